using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace ObsaRel.Desktop.Views;

/// <summary>
/// Bildirim balonu/toastı.
/// Ekranın sağ altında beliriyor; tıklanınca verilen eylem çalışıp balon
/// kapanıyor; 7 sn'de kayboluyor.
/// Görev çubuğunda görünmeyen (ShowInTaskbar=False), Topmost, şeffaf pencere
/// üzerinde köşeli border.
/// </summary>
public partial class BildirimBalonu : Window
{
    // Balonu ana akıştan koparmadan gösterir; tıkla-kaybol.
    public static void Goster(string baslik, string detay, Action? tiklandiginda)
    {
        var balon = new BildirimBalonu();
        balon.BaslikYazi.Text = baslik;
        balon.DetayYazi.Text = detay;

        // Konum: ana iş akışını kesmemek için ekranın çalışma alanının
        // SAĞ ALT köşesi.
        var ekran = balon.Screens.Primary ?? balon.Screens.All.FirstOrDefault();
        // With no screen found, the window keeps its default position.
        if (ekran is not null)
        {
            // WorkingArea is in physical pixels while Width/Height are logical units, hence the
            // Scaling factor. At 1.5, the 320-wide balloon takes 480 px, plus a 16 px gap from the
            // edge.
            var bounds = ekran.WorkingArea;
            balon.Position = new PixelPoint(
                bounds.X + bounds.Width - (int)(balon.Width * ekran.Scaling) - 16,
                bounds.Y + bounds.Height - (int)(balon.Height * ekran.Scaling) - 16);
        }

        // Kapat düğmesiyle kapan.
        balon.KapatDugme.Click += (_, _) => balon.Kapat();

        balon.PointerPressed += (_, e) =>
        {
            // Only a left click runs the action and closes.
            if (e.GetCurrentPoint(balon).Properties.IsLeftButtonPressed)
            {
                tiklandiginda?.Invoke();
                balon.Kapat();
            }
        };

        // 7 sn'de kendi kendine kapan.
        balon._sayac = new DispatcherTimer { Interval = TimeSpan.FromSeconds(7) };
        balon._sayac.Tick += (_, _) => balon.Kapat();
        balon._sayac.Start();

        balon.Show();
    }

    private DispatcherTimer? _sayac;

    private void Kapat()
    {
        // Stopping the timer keeps a later Tick from calling Kapat again after closing.
        _sayac?.Stop();
        _sayac = null;
        Close();
    }

    public BildirimBalonu() => InitializeComponent();
}
