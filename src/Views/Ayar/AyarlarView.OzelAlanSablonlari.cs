/*
 * Builds three static Avalonia data templates in code, each creating new controls per item and
 * binding them by property name to whatever object is the item's data context. Two templates show
 * a single bound text. The richer one stacks a semibold name row, holding an optional badge, above
 * a dimmed type line.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace ObsaRel.Desktop.Views.Ayar;

public partial class AyarlarView : UserControl
{
    /// <summary>
    /// Because the template is typed to object, the Ad path is resolved at runtime, so an item
    /// without that property shows no text.
    /// </summary>
    public static FuncDataTemplate<object> AdSablonu { get; } = new((_, _) =>
    {
        var metin = new TextBlock();
        metin.Bind(TextBlock.TextProperty, new Binding("Ad"));
        return metin;
    });

    public static FuncDataTemplate<object> OzelAlanSablonu { get; } = new((_, _) =>
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(2, 3, 2, 3),
        };

        // The body sits in the star column; nothing is placed in the Auto column here.
        var govde = new StackPanel { Spacing = 1 };
        Grid.SetColumn(govde, 0);
        grid.Children.Add(govde);

        var baslikSatiri = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
        };
        govde.Children.Add(baslikSatiri);

        var ad = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            FontSize = 12.5,
        };
        ad.Bind(TextBlock.TextProperty, new Binding("Ad"));
        baslikSatiri.Children.Add(ad);

        var zorunluRozeti = new Border
        {
            Background = new ImmutableSolidColorBrush(0xFFC2485B),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(5, 0, 5, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock
            {
                Text = "ZORUNLU",
                FontSize = 8.5,
                Foreground = Brushes.White,
                FontWeight = FontWeight.Bold,
            },
        };
        // The badge shows only while the item's Zorunlu value is true, and when hidden it takes no
        // space in the row.
        zorunluRozeti.Bind(Visual.IsVisibleProperty, new Binding("Zorunlu"));
        baslikSatiri.Children.Add(zorunluRozeti);

        var tip = new TextBlock
        {
            FontSize = 10.5,
            Opacity = 0.6,
        };
        // The raw Tip value is passed through the shared converter instance to produce display
        // text.
        tip.Bind(TextBlock.TextProperty, new Binding("Tip") { Converter = OzelAlanTipAdDonusturucu.Ornek });
        govde.Children.Add(tip);

        return grid;
    });

    public static FuncDataTemplate<object> BaslikSablonu { get; } = new((_, _) =>
    {
        var metin = new TextBlock();
        metin.Bind(TextBlock.TextProperty, new Binding("Baslik"));
        return metin;
    });
}
