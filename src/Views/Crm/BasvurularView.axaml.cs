using Avalonia.Controls;

namespace ObsaRel.Desktop.Views.Crm;

public partial class BasvurularView : UserControl
{
}
