/*
 * Refreshes the price list through its search command whenever the tab control switches back to
 * its first tab.
 */
using Avalonia.Controls;
using ObsaRel.Desktop.ViewModels.Katalog;

namespace ObsaRel.Desktop.Views.Katalog;

public partial class KatalogView : UserControl
{
    public KatalogView()
    {
        InitializeComponent();
    }

    /// <summary>Fiyat listesine dönülünce liste yenilenir: Eğitimler sekmesindeki fiyat değişikliği görünür.</summary>
    private void SekmeDegisti(object? sender, SelectionChangedEventArgs e)
    {
        // e.Source == sender drops selection events bubbling up from nested lists, and
        // RemovedItems > 0 skips the initial selection.
        if (e.Source == sender && e.RemovedItems.Count > 0 && sender is TabControl { SelectedIndex: 0 }
            && DataContext is KatalogViewModel vm)
            vm.FiyatListesi.AraCommand.Execute(null);
    }
}
