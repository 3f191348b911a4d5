/*
 * Builds list-row controls in code for the students view: instalment rows, payment rows and
 * single-text rows. Each static method takes binding paths as strings, creates TextBlocks laid out
 * in a Grid and binds them to those paths, so the returned control shows fields of whatever item
 * becomes its data context. Number and date formats, column widths and colours are fixed here,
 * while theme brushes are looked up as dynamic resources. The methods share no state and can be
 * called in any order.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace ObsaRel.Desktop.Views.Kayit;

public partial class OgrencilerView : UserControl
{
    private static Control TaksitSatiriOlustur(string vadeYolu, string sozYolu, string odenenYolu, string tutarYolu)
    {
        // Auto,*,Auto puts the due date at the left, lets the promise text take the leftover
        // width, and pushes the amounts to the right edge.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Margin = new Thickness(2)
        };

        // The fixed 82 width keeps the date column the same size on every row, so the columns line
        // up down the list.
        var vade = new TextBlock
        {
            Width = 82,
            FontSize = 12.5,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(vade, 0);
        vade.Bind(TextBlock.TextProperty, new Binding(vadeYolu) { StringFormat = "{0:dd.MM.yyyy}" });
        grid.Children.Add(vade);

        var soz = new TextBlock
        {
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(soz, 1);
        // A dynamic resource is re-read when the resource changes, so the muted colour follows a
        // theme switch.
        soz.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SolukMetinFirca"));
        // FallbackValue leaves the cell empty when the promised-date path cannot be resolved on
        // the row item, TargetNullValue when the instalment has no promise.
        soz.Bind(TextBlock.TextProperty, new Binding(sozYolu) { StringFormat = "⏰ söz {0:dd.MM}", FallbackValue = "", TargetNullValue = "" });
        grid.Children.Add(soz);

        var tutarlar = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 5,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(tutarlar, 2);

        var odenen = new TextBlock
        {
            FontSize = 12.5,
            Foreground = new ImmutableSolidColorBrush(0xFF1FA855),
            FontWeight = FontWeight.SemiBold
        };
        // N0 rounds to whole units with the current culture's group separator; only the total
        // carries the currency sign, so a row reads like "1.500 / 3.000 ₺" in a culture that
        // groups with dots.
        odenen.Bind(TextBlock.TextProperty, new Binding(odenenYolu) { StringFormat = "{0:N0}" });
        tutarlar.Children.Add(odenen);

        tutarlar.Children.Add(new TextBlock
        {
            FontSize = 12.5,
            Text = "/",
            Opacity = 0.5
        });

        var tutar = new TextBlock
        {
            FontSize = 12.5,
            FontWeight = FontWeight.SemiBold
        };
        tutar.Bind(TextBlock.TextProperty, new Binding(tutarYolu) { StringFormat = "{0:N0} ₺" });
        tutarlar.Children.Add(tutar);

        grid.Children.Add(tutarlar);
        return grid;
    }

    private static Control OdemeSatiriOlustur(string tarihYolu, string tutarYolu, string aciklamaYolu, string kaynakYolu)
    {
        // Only the bottom edge has thickness, drawing a separator line under each payment row.
        var kenar = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(2, 6, 2, 6)
        };
        kenar.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("KenarFirca"));

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto")
        };

        var tarih = new TextBlock
        {
            Width = 102,
            FontSize = 11.5,
            Opacity = 0.7
        };
        Grid.SetColumn(tarih, 0);
        // Time is included here because several payments can fall on the same day, unlike
        // instalment due dates.
        tarih.Bind(TextBlock.TextProperty, new Binding(tarihYolu) { StringFormat = "{0:dd.MM.yyyy HH:mm}" });
        grid.Children.Add(tarih);

        var tutar = new TextBlock
        {
            FontSize = 12.5,
            FontWeight = FontWeight.Bold,
            Foreground = new ImmutableSolidColorBrush(0xFF1FA855)
        };
        Grid.SetColumn(tutar, 1);
        // N2 keeps kuruş precision, whereas instalment amounts are rounded to whole lira.
        tutar.Bind(TextBlock.TextProperty, new Binding(tutarYolu) { StringFormat = "{0:N2} ₺" });
        grid.Children.Add(tutar);

        var aciklama = new TextBlock
        {
            FontSize = 11.5,
            Margin = new Thickness(10, 0, 0, 0),
            Opacity = 0.7,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(aciklama, 2);
        // No format or fallback is set, so the bound value is shown as-is.
        aciklama.Bind(TextBlock.TextProperty, new Binding(aciklamaYolu));
        grid.Children.Add(aciklama);

        var kaynak = new TextBlock
        {
            FontSize = 11,
            Opacity = 0.5,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(kaynak, 3);
        kaynak.Bind(TextBlock.TextProperty, new Binding(kaynakYolu));
        grid.Children.Add(kaynak);

        kenar.Child = grid;
        return kenar;
    }

    /// <summary>
    /// Used for rows that only need one bound text value, with no layout or styling.
    /// </summary>
    private static Control MetinSatiriOlustur(string metinYolu)
    {
        var metin = new TextBlock();
        metin.Bind(TextBlock.TextProperty, new Binding(metinYolu));
        return metin;
    }
}
