using Avalonia.Controls;

namespace ObsaRel.Desktop.Views.Crm;

public partial class BasvurularView : UserControl
{
    public BasvurularView()
    {
        // Builds the controls declared in BasvurularView.axaml; they exist only after this call.
        InitializeComponent();
    }
}
