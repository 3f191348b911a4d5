using Avalonia.Controls;

namespace ObsaRel.Desktop.Views.Rapor;

public partial class RaporlarView : UserControl
{
    public RaporlarView()
    {
        // Loads the paired markup layout; child controls exist only after this call.
        InitializeComponent();
    }
}
