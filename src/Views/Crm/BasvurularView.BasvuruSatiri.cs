/*
 * Builds the visual tree for one leads-list row in code: a name-and-timestamp header, the note, an
 * optional callback-date line and an optional viewer line, stacked inside a bordered box. Texts
 * bind to the row's data context, with most fields read through its Dto property.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace ObsaRel.Desktop.Views.Crm;

/// <summary>Basvurular (CRM leads) listesi.</summary>
public partial class BasvurularView : UserControl
{
    /// <summary>Liste satiri: ad, kayit zamani, not ve varsa tekrar arama tarihi.</summary>
    private static Control BasvuruSatiriSablonu()
    {
        var ad = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("AdSoyad"),
            FontWeight = FontWeight.SemiBold,
            FontSize = 12
        };

        // HH gives a 24-hour clock, so the time shows as hours:minutes after the day.month.year
        // date.
        var tarih = new TextBlock
        {
            FontSize = 11,
            Opacity = 0.6,
            [!TextBlock.TextProperty] = new Binding("Dto.OlusturmaTarihi") { StringFormat = "{0:dd.MM.yyyy HH:mm}" }
        };

        var ustSatir = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10
        };
        ustSatir.Children.Add(ad);
        ustSatir.Children.Add(tarih);

        // Wrapping lets long notes make the row taller instead of being cut off.
        var not = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Dto.Notlar"),
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
            Opacity = 0.85
        };

        // IsNotNull hides this line while TekrarAramaTarihi is null, so the callback text appears
        // only when a date is set; the viewer line below works the same way on Gorusen.
        var tekrarArama = new TextBlock
        {
            FontSize = 11,
            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SolukMetinFirca"),
            [!TextBlock.TextProperty] = new Binding("Dto.TekrarAramaTarihi") { StringFormat = "⏰ Tekrar arama: {0:dd.MM.yyyy}" },
            [!Visual.IsVisibleProperty] = new Binding("Dto.TekrarAramaTarihi") { Converter = ObjectConverters.IsNotNull }
        };

        // Kaydı başka bir programda açmış kullanıcı (canlı kanaldan).
        var gorusen = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            Foreground = new SolidColorBrush(Color.Parse("#D97706")),
            [!TextBlock.TextProperty] = new Binding("Gorusen") { StringFormat = "👁 {0} görüşüyor" },
            [!Visual.IsVisibleProperty] = new Binding("Gorusen") { Converter = ObjectConverters.IsNotNull }
        };

        // The order of the Add calls sets the top-to-bottom order within the row.
        var icerik = new StackPanel { Spacing = 2 };
        icerik.Children.Add(ustSatir);
        icerik.Children.Add(not);
        icerik.Children.Add(tekrarArama);
        icerik.Children.Add(gorusen);

        // Only the bottom edge is 1 pixel thick, so stacked rows get a single separator line
        // between them.
        return new Border
        {
            [!Border.BorderBrushProperty] = new DynamicResourceExtension("KenarFirca"),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(2, 7, 2, 7),
            Margin = new Thickness(0, 1, 0, 1),
            Child = icerik
        };
    }
}
