/*
 * Avalonia user control whose code-behind only loads its markup layout.
 */
using Avalonia.Controls;

namespace ObsaRel.Desktop.Views.Ayar;

public partial class AktarimView : UserControl
{
    public AktarimView()
    {
        // Child controls from the markup exist only after this call.
        InitializeComponent();
    }
}
