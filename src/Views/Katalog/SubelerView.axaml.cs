/*
 * Loads the control's XAML; the code-behind adds nothing else.
 */
using Avalonia.Controls;

namespace ObsaRel.Desktop.Views.Katalog;

public partial class SubelerView : UserControl
{
    public SubelerView()
    {
        InitializeComponent();
    }
}
