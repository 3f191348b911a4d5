using ObsaRel.Shared.Duyurular;
using ObsaRel.Shared.OzelAlan;

namespace ObsaRel.Desktop.ViewModels.Ayar;

/// <summary>Duyuru tür seçeneği.</summary>
public record DuyuruTurSecenek(string Baslik, DuyuruTuru Tur);

/// <summary>Özel alan tip seçeneği.</summary>
public record TipSecenek(string Baslik, OzelAlanTipi Tip);
