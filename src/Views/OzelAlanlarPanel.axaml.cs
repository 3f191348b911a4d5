/*
 * Avalonia user control whose constructor only loads the layout declared in its XAML.
 */
using Avalonia.Controls;

namespace ObsaRel.Desktop.Views;

public partial class OzelAlanlarPanel : UserControl
{
    public OzelAlanlarPanel()
    {
        InitializeComponent();
    }
}
