/*
 * Avalonia user control whose constructor only builds its markup-declared layout.
 */
using Avalonia.Controls;

namespace ObsaRel.Desktop.Views;

public partial class LoginView : UserControl
{
    public LoginView()
    {
        InitializeComponent();
    }
}
