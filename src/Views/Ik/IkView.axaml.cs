/*
 * Builds, in code, two kinds of controls whose content all comes from bindings on their
 * DataContext: a three-column row with a type badge, a start-to-end date range and a status badge,
 * and a single text block bound to Ad. Both methods only create and return the control tree. The
 * item given as DataContext must expose Tur, Baslangic, Bitis and Durum for the row, and Ad for
 * the text block.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace ObsaRel.Desktop.Views.Ik;

public partial class IkView : UserControl
{
    private static Control IzinSatiriOlustur()
    {
        // Auto,*,Auto keeps both badges at their natural width on the sides, while the date panel
        // in the middle stretches over the remaining space.
        var izgara = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Margin = new Thickness(2)
        };

        var turRozeti = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(7),
            Padding = new Thickness(7, 1, 7, 1),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(turRozeti, 0);
        // A dynamic resource binding, unlike a one-time lookup, lets the border follow later
        // changes to the KenarFirca resource.
        turRozeti.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("KenarFirca"));

        var turMetni = new TextBlock { FontSize = 10.5 };
        turMetni.Bind(TextBlock.TextProperty, new Binding("Tur") { Converter = IzinTurAdDonusturucu.Ornek });
        turMetni.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SolukMetinFirca"));
        turRozeti.Child = turMetni;
        izgara.Children.Add(turRozeti);

        var tarihPaneli = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 5,
            Margin = new Thickness(8, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(tarihPaneli, 1);

        var baslangicMetni = new TextBlock { FontSize = 12 };
        // The start date shows only day and month, while the end date adds the year, so the range
        // reads compactly.
        baslangicMetni.Bind(TextBlock.TextProperty, new Binding("Baslangic") { StringFormat = "{0:dd.MM}" });
        tarihPaneli.Children.Add(baslangicMetni);

        tarihPaneli.Children.Add(new TextBlock
        {
            FontSize = 12,
            Text = "→",
            Opacity = 0.5
        });

        var bitisMetni = new TextBlock { FontSize = 12 };
        bitisMetni.Bind(TextBlock.TextProperty, new Binding("Bitis") { StringFormat = "{0:dd.MM.yyyy}" });
        tarihPaneli.Children.Add(bitisMetni);
        izgara.Children.Add(tarihPaneli);

        var onayRozeti = new Border
        {
            CornerRadius = new CornerRadius(7),
            Padding = new Thickness(7, 1, 7, 1),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(onayRozeti, 2);
        // Background and label both derive from Durum through separate converters, so the badge
        // colour and text update together when Durum changes.
        onayRozeti.Bind(Border.BackgroundProperty, new Binding("Durum") { Converter = OnayRenkDonusturucu.Ornek });

        // The foreground is a fixed white brush, not a theme resource like the type badge's text.
        var onayMetni = new TextBlock
        {
            FontSize = 9.5,
            Foreground = Brushes.White,
            FontWeight = FontWeight.SemiBold
        };
        onayMetni.Bind(TextBlock.TextProperty, new Binding("Durum") { Converter = OnayAdDonusturucu.Ornek });
        onayRozeti.Child = onayMetni;
        izgara.Children.Add(onayRozeti);

        return izgara;
    }

    private static Control AdMetniOlustur()
    {
        var metin = new TextBlock();
        metin.Bind(TextBlock.TextProperty, new Binding("Ad"));
        return metin;
    }
}
