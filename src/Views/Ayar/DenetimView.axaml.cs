using Avalonia.Controls;

namespace ObsaRel.Desktop.Views.Ayar
{
    public partial class DenetimView : UserControl
    {
        /// <summary>
        /// Loads the markup from DenetimView.axaml; without it the page stays empty.
        /// </summary>
        public DenetimView() => InitializeComponent();
    }
}
