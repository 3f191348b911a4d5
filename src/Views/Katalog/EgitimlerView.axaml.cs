/*
 * Loads the control's XAML; the code-behind adds nothing else.
 */
using Avalonia.Controls;

namespace ObsaRel.Desktop.Views.Katalog;

public partial class EgitimlerView : UserControl
{
    public EgitimlerView()
    {
        InitializeComponent();
    }
}
