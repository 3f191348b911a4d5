/*
 * Owns one tray icon whose tooltip counts new applications since the last reset. Clicking the icon
 * raises the main window, and the same action is handed to the balloon. Kur must run before the
 * count can appear in the tooltip; without it only the balloon is shown. Counter changes are
 * posted to the UI thread, so _sayac is only touched there.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform;
using Avalonia.Threading;
using ObsaRel.Desktop.Views;

namespace ObsaRel.Desktop.Services;

/// <summary>Sistem tepsisi simgesi: yeni başvuru sayısını gösterir, yeni başvuruda balon açar.</summary>
public static class TepsiServisi
{
    private static TrayIcon? _simge;
    private static int _sayac;

    public static void Kur()
    {
        if (Application.Current is null) return;
        // Registers this icon as the application's only tray icon.
        _simge = new TrayIcon
        {
            Icon = new WindowIcon(AssetLoader.Open(new Uri("avares://ObsaRel.Desktop/Assets/edupro.ico"))),
            ToolTipText = "EDU PRO Suite"
        };
        _simge.Clicked += (_, _) => PencereyiOneGetir();
        TrayIcon.SetIcons(Application.Current, new TrayIcons { _simge });
    }

    /// <summary>SignalR iş parçacığından çağrılabilir; iş UI iş parçacığında yapılır.</summary>
    public static void YeniBasvuruBildir(string adVeyaTelefon) => Dispatcher.UIThread.Post(() =>
    {
        _sayac++;
        if (_simge is not null) _simge.ToolTipText = $"EDU PRO Suite · {_sayac} yeni başvuru";
        BildirimBalonu.Goster("Yeni başvuru", adVeyaTelefon, PencereyiOneGetir);
    });

    public static void SayaciSifirla() => Dispatcher.UIThread.Post(() =>
    {
        _sayac = 0;
        if (_simge is not null) _simge.ToolTipText = "EDU PRO Suite";
    });

    private static void PencereyiOneGetir()
    {
        var pencere = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        // Does nothing without a classic desktop lifetime or a main window; a minimized window is
        // restored before it is activated.
        if (pencere is null) return;
        if (pencere.WindowState == WindowState.Minimized) pencere.WindowState = WindowState.Normal;
        pencere.Activate();
    }
}
