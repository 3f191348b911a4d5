/*
 * Avalonia user control whose constructor builds the layout declared in markup.
 */
using Avalonia.Controls;

namespace ObsaRel.Desktop.Views.Ayar;

public partial class AyarlarView : UserControl
{
    public AyarlarView()
    {
        // Markup-declared child controls exist only after this call.
        InitializeComponent();
    }
}
