/*
 * Code-behind for the users page. Its one handler clears the branch picker, so the binding empties
 * the selected branch.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace ObsaRel.Desktop.Views.Yetki;

public partial class KullanicilarView : UserControl
{
    public KullanicilarView()
    {
        InitializeComponent();
    }

    /// <summary>Şube seçimini kaldırır; SecilenSube bağlama ile boşalır.</summary>
    private void SubesizClick(object? sender, RoutedEventArgs e) => SubeKutusu.SelectedItem = null;
}
