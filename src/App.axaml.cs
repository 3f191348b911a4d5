/*
 * Starts the Avalonia application by loading its XAML, then, after framework initialization, calls
 * TemaServisi.KayitliTemayiUygula and, only under a classic desktop lifetime, creates MainWindow
 * bound to a new MainWindowViewModel before calling TepsiServisi.Kur.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Templates;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Transformation;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using ObsaRel.Desktop.ViewModels;
using ObsaRel.Desktop.Views;
using ObsaRel.Desktop.Services;
using Avalonia.Controls;
using Velopack;

namespace ObsaRel.Desktop;

public class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        TemaServisi.KayitliTemayiUygula();
        // Any other lifetime, such as single-view, gets neither a main window nor the
        // TepsiServisi.Kur call.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow { DataContext = new MainWindowViewModel() };
            TepsiServisi.Kur();
        }

        base.OnFrameworkInitializationCompleted();
    }
}
