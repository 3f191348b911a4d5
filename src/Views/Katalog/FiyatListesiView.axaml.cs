/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace ObsaRel.Desktop.Views.Katalog
{
    public partial class FiyatListesiView : UserControl
    {
        public FiyatListesiView()
        {
            // Builds the markup's controls; named controls are null before this runs.
            InitializeComponent();
        }
    }
}
