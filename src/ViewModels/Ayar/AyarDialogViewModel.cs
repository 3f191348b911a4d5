using ObsaRel.Shared.Duyurular;
using ObsaRel.Shared.OzelAlan;

namespace ObsaRel.Desktop.ViewModels.Ayar;
