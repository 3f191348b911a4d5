/*
 * Builds, in code, the row template for the renewal report list. Each row is a bordered
 * five-column grid holding name, phone, training name over document number, validity end date, and
 * a remaining-days badge. Cells bind by property name to the row's DataContext. The badge shares
 * one value, KalanGun, between two converters: KalanGunDonusturucu turns it into text, and a
 * colour converter sets its background.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using ObsaRel.Desktop.ViewModels.Rapor;
using ObsaRel.Desktop.Views.Kayit;

namespace ObsaRel.Desktop.Views.Rapor;

public partial class RaporlarView : UserControl
{
    // Yenileme satırı: ad, telefon, eğitim ve belge no, geçerlilik sonu ve kalan gün rozeti
    public static FuncDataTemplate<object> YenilemeSatiriSablonu { get; } =
        new FuncDataTemplate<object>((_, _) => YenilemeSatiriOlustur());

    /// <summary>
    /// Each call builds a fresh control tree because the template lambda ignores both of its
    /// arguments, so no controls are shared between rows.
    /// </summary>
    private static Control YenilemeSatiriOlustur()
    {
        // Only the bottom edge has thickness, which draws one separator line under each row.
        var satir = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(4, 7)
        };
        // Binding to the resource observable makes the brush follow later changes to the
        // KenarFirca resource instead of reading it once.
        satir.Bind(Border.BorderBrushProperty, satir.GetResourceObservable("KenarFirca"));

        // Star columns split what the fixed 420 pixels leave: at 600 wide, names and trainings get
        // 90 each.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,150,*,140,130") };
        satir.Child = grid;

        var adSoyad = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        adSoyad[!TextBlock.TextProperty] = new Binding("OgrenciAdi");
        Grid.SetColumn(adSoyad, 0);
        grid.Children.Add(adSoyad);

        var telefon = new TextBlock
        {
            FontSize = 12.5,
            VerticalAlignment = VerticalAlignment.Center
        };
        telefon[!TextBlock.TextProperty] = new Binding("Telefon");
        Grid.SetColumn(telefon, 1);
        grid.Children.Add(telefon);

        // Stacking puts the faded document number directly beneath the training name inside column
        // 2.
        var egitimBelgePaneli = new StackPanel
        {
            Spacing = 1,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(egitimBelgePaneli, 2);
        grid.Children.Add(egitimBelgePaneli);

        var egitimAdi = new TextBlock
        {
            FontSize = 12.5,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        egitimAdi[!TextBlock.TextProperty] = new Binding("EgitimAdi");
        egitimBelgePaneli.Children.Add(egitimAdi);

        var belgeNo = new TextBlock
        {
            FontSize = 10.5,
            Opacity = 0.6
        };
        belgeNo[!TextBlock.TextProperty] = new Binding("BelgeNo");
        egitimBelgePaneli.Children.Add(belgeNo);

        var gecerlilikSonu = new TextBlock
        {
            FontSize = 12.5,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        // StringFormat only shapes formattable values such as dates, giving two-digit day and
        // month separated by dots.
        gecerlilikSonu[!TextBlock.TextProperty] = new Binding("GecerlilikSonu") { StringFormat = "{0:dd.MM.yyyy}" };
        Grid.SetColumn(gecerlilikSonu, 3);
        grid.Children.Add(gecerlilikSonu);

        var rozet = new Border
        {
            CornerRadius = new CornerRadius(7),
            Padding = new Thickness(8, 2),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The badge text comes from KalanGun; VadeRenkDonusturucu reads only a true flag or a
        // "Geciken" text, so for a day count the badge stays amber.
        rozet[!Border.BackgroundProperty] = new Binding("KalanGun") { Converter = VadeRenkDonusturucu.Ornek };
        Grid.SetColumn(rozet, 4);
        grid.Children.Add(rozet);

        // White text relies on the badge background being coloured, so the text stays readable on
        // it.
        var kalanGun = new TextBlock
        {
            FontSize = 9.5,
            Foreground = Brushes.White,
            FontWeight = FontWeight.SemiBold
        };
        kalanGun[!TextBlock.TextProperty] = new Binding("KalanGun") { Converter = KalanGunDonusturucu.Ornek };
        rozet.Child = kalanGun;

        return satir;
    }
}

/// <summary>Kalan gün rozeti: eksi değer dolmuş belgedir ("3 gün önce doldu"), değilse "12 gün kaldı".</summary>
public class KalanGunDonusturucu : Avalonia.Data.Converters.IValueConverter
{
    /// <summary>
    /// The converter holds no state, so this single instance can be reused by every row.
    /// </summary>
    public static readonly KalanGunDonusturucu Ornek = new();

    /// <summary>
    /// A negative count is negated, so -3 gives "3 gün önce doldu". Zero counts as not expired and
    /// gives "0 gün kaldı". A value that is not an int gives null, which leaves the badge empty.
    /// </summary>
    public object? Convert(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) =>
        value is int gun ? (gun < 0 ? $"{-gun} gün önce doldu" : $"{gun} gün kaldı") : null;

    /// <summary>
    /// The binding is one-way in use. DoNothing leaves the source untouched if a write-back is ever
    /// attempted.
    /// </summary>
    public object ConvertBack(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => Avalonia.Data.BindingOperations.DoNothing;
}
