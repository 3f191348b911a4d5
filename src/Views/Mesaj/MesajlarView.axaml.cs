/*
 * Avalonia user control whose constructor only loads its XAML layout.
 */
using Avalonia.Controls;

namespace ObsaRel.Desktop.Views.Mesaj;

public partial class MesajlarView : UserControl
{
    public MesajlarView()
    {
        // Without this call, the view shows none of its markup.
        InitializeComponent();
    }
}
