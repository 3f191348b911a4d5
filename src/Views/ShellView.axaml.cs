/*
 * Loads the main screen's XAML; there is no other code-behind.
 */
using Avalonia.Controls;

namespace ObsaRel.Desktop.Views;

public partial class ShellView : UserControl
{
    public ShellView()
    {
        InitializeComponent();
    }
}
