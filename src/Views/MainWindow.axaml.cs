/*
 * Code-behind for a window with its own title bar: pressing or double-tapping the title area moves
 * or maximizes the window, buttons minimize, maximize or close it, and a theme button shows a
 * glyph matching TemaServisi's theme.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using ObsaRel.Desktop.Services;

namespace ObsaRel.Desktop.Views;

/// <summary>
/// Özel başlık çubuklu pencere. Başlık çubuğunda sürükleme ve çift tıklamayla
/// buyutme/küçültme var; sağ üstte bildirim + tema + klasik pencere düğmeleri bulunur.
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        // Set on Loaded so the glyph matches the current theme at startup.
        Loaded += (_, _) => TemaButonuGuncelle(TemaServisi.KaranlikMi);
    }

    private void TemaTiklandi(object? sender, RoutedEventArgs e)
    {
        // Degistir's result is used as the new dark flag.
        TemaButonuGuncelle(TemaServisi.Degistir());
    }

    private void TemaButonuGuncelle(bool karanlikMi)
    {
        // Dark theme shows a sun; light shows a moon.
        TemaButonu.Content = karanlikMi ? "☀" : "☽";
    }

    /// <summary>Başlık çubuğundan sürükleyerek pencereyi taşı.</summary>
    private void BaslikBasildi(object? sender, PointerPressedEventArgs e)
    {
        // Only a left-button press starts a drag.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            BeginMoveDrag(e);
    }

    private void BaslikCiftTiklandi(object? sender, TappedEventArgs e) => BuyutKucult();
    private void KucultTiklandi(object? sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;
    private void BuyutTiklandi(object? sender, RoutedEventArgs e) => BuyutKucult();
    private void KapatTiklandi(object? sender, RoutedEventArgs e) => Close();

    private void BuyutKucult()
    {
        // Any state other than Maximized, including Minimized, becomes Maximized.
        WindowState = WindowState == WindowState.Maximized
            ? WindowState.Normal
            : WindowState.Maximized;
    }
}
