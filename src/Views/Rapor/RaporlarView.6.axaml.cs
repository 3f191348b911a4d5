using Avalonia.Controls;

namespace ObsaRel.Desktop.Views.Rapor;

public partial class RaporlarView : UserControl
{
    /// <summary>
    /// Loads the paired markup; its bindings resolve against the assigned DataContext.
    /// </summary>
    public RaporlarView() => InitializeComponent();
}
