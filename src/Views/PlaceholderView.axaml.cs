/*
 * Avalonia user control with no logic beyond loading its XAML-declared layout.
 */
using Avalonia.Controls;

namespace ObsaRel.Desktop.Views;

public partial class PlaceholderView : UserControl
{
    public PlaceholderView()
    {
        InitializeComponent();
    }
}
