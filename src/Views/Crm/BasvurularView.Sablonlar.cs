/*
 * Builds, in code, the item templates for the applications view. Salesperson, training, status
 * target and withdrawal reason lists get a single bound text line. Enrollment training gets a
 * name-and-fee row, messages get a chat-style bubble, and call history gets a bordered multi-line
 * row. Each method returns a new control whose bindings resolve against the data context of the
 * item it is placed in. The shared static DurumAdi converter turns status enum values into display
 * names for the call-history header.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using System;
using ObsaRel.Desktop.ViewModels.Crm;
using ObsaRel.Shared.Crm;

namespace ObsaRel.Desktop.Views.Crm;

public partial class BasvurularView : UserControl
{
    /// <summary>
    /// Shows only the AdSoyad property of the bound item.
    /// </summary>
    private static Control SatisciSablonu()
    {
        return new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("AdSoyad")
        };
    }

    /// <summary>
    /// Builds the same control as DurumHedefSablonu; both bind the item's Ad property.
    /// </summary>
    private static Control DuzenEgitimSablonu()
    {
        return new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Ad")
        };
    }

    private static Control DurumHedefSablonu()
    {
        return new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Ad")
        };
    }

    /// <summary>
    /// Shows the item's Deger property rather than a name.
    /// </summary>
    private static Control VazgecmeNedeniSablonu()
    {
        return new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Deger")
        };
    }

    /// <summary>
    /// Places the training name and its current fee on one line, 8 pixels apart.
    /// </summary>
    private static Control KayitEgitimSablonu()
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };

        panel.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Ad")
        });

        // Shown dimmed beside the name. FallbackValue makes it empty when GuncelFiyat.EgitimUcreti
        // cannot be resolved, for example when GuncelFiyat is null, so the parentheses never appear alone.
        // N0 groups digits with no decimals by the current culture, so 12500 can render as
        // "(12.500 ₺)".
        panel.Children.Add(new TextBlock
        {
            Opacity = 0.6,
            [!TextBlock.TextProperty] = new Binding("GuncelFiyat.EgitimUcreti")
            {
                StringFormat = "({0:N0} ₺)",
                FallbackValue = ""
            }
        });

        return panel;
    }

    private static Control MesajSablonu()
    {
        // The background comes from a dynamic resource, so it follows resource changes at runtime.
        // Left alignment together with the 420 maximum width keeps long messages wrapping inside a
        // narrow bubble instead of stretching across the list.
        var balon = new Border
        {
            [!Border.BackgroundProperty] = new DynamicResourceExtension("MesajBalonuFirca"),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(10, 7, 10, 7),
            Margin = new Thickness(0, 3, 0, 3),
            HorizontalAlignment = HorizontalAlignment.Left,
            MaxWidth = 420
        };

        var icerik = new StackPanel();
        balon.Child = icerik;

        icerik.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Icerik"),
            TextWrapping = TextWrapping.Wrap,
            FontSize = 13
        });

        // The timestamp is dimmed and rendered as day.month.year and 24-hour hours:minutes.
        icerik.Children.Add(new TextBlock
        {
            FontSize = 10,
            Opacity = 0.55,
            Margin = new Thickness(0, 3, 0, 0),
            [!TextBlock.TextProperty] = new Binding("Tarih")
            {
                StringFormat = "{0:dd.MM.yyyy HH:mm}"
            }
        });

        return balon;
    }

    /// <summary>
    /// Takes the Ad of the first entry in DurumFiltreleri whose Durum equals the value. First
    /// throws when no entry matches, so every status shown through this converter needs an entry.
    /// </summary>
    private static readonly FuncValueConverter<BasvuruDurumu, string> DurumAdi =
        new(d => BasvurularViewModel.DurumFiltreleri.First(f => f.Durum == d).Ad);

    /// <summary>Arama geçmişinin satırı: zaman, arayan ve sonuç; altında not, vazgeçme nedeni ve tekrar arama günü.</summary>
    private static Control AramaSablonu()
    {
        var icerik = new StackPanel { Spacing = 2 };
        // A call by someone named A in status X renders like "dd.MM.yyyy HH:mm · A · X", with the
        // status shown as its display name from DurumAdi.
        icerik.Children.Add(new TextBlock
        {
            FontSize = 11.5,
            FontWeight = FontWeight.SemiBold,
            [!TextBlock.TextProperty] = new MultiBinding
            {
                StringFormat = "{0:dd.MM.yyyy HH:mm} · {1} · {2}",
                Bindings = { new Binding("Tarih"), new Binding("Arayan"), new Binding("Durum") { Converter = DurumAdi } }
            }
        });
        // Each tuple pairs a property path with its format. A second binding on the same path
        // hides the line when the value is null, so a missing note, reason or callback date takes
        // no space. An empty string is not null and still takes a line.
        foreach (var (yol, bicim) in new[] { ("Not", "{0}"), ("VazgecmeNedeni", "Vazgeçme nedeni: {0}"), ("TekrarAramaTarihi", "⏰ Tekrar arama: {0:dd.MM.yyyy}") })
            icerik.Children.Add(new TextBlock
            {
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                Opacity = 0.85,
                [!TextBlock.TextProperty] = new Binding(yol) { StringFormat = bicim },
                [!Visual.IsVisibleProperty] = new Binding(yol) { Converter = ObjectConverters.IsNotNull }
            });

        // The bottom-only 1-pixel border separates consecutive call rows.
        return new Border
        {
            [!Border.BorderBrushProperty] = new DynamicResourceExtension("KenarFirca"),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(2, 6, 2, 6),
            Child = icerik
        };
    }
}
