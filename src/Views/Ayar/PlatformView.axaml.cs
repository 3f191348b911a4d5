using Avalonia.Controls;

namespace ObsaRel.Desktop.Views.Ayar;

public partial class PlatformView : UserControl
{
    public PlatformView()
    {
        // Loads the paired AXAML, whose compiled bindings expect a PlatformViewModel DataContext.
        InitializeComponent();
    }
}
