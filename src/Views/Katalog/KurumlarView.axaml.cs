/*
 * Loads the control's XAML; the code-behind adds nothing else.
 */
using Avalonia.Controls;

namespace ObsaRel.Desktop.Views.Katalog;

public partial class KurumlarView : UserControl
{
    public KurumlarView()
    {
        InitializeComponent();
    }
}
