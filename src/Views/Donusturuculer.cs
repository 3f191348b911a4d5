/*
 * Provides shared view helpers: the product version text, an SVG path to geometry converter used
 * for icons, and two width converters. The width converters share one threshold, so the brand
 * column shows or collapses together on wide windows.
 */
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace ObsaRel.Desktop.Views;

/// <summary>Ürün adı ve sürümü (giriş ekranının altında).</summary>
public static class Urun
{
    public static readonly string Surum = "Sürüm " +
        (Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.0");
    public static readonly string AdVeSurum = "EDU PRO Suite · " + Surum;
}

/// <summary>SVG yol metninden çizilebilir geometri.</summary>
public class GeometriDonusturucu : IValueConverter
{
    public static readonly GeometriDonusturucu Ornek = new();

    public object? Convert(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture)
    {
        // Boş ya da bozuk yol simgesiz kalır.
        if (value is not string yol || string.IsNullOrWhiteSpace(yol)) return null;
        try { return StreamGeometry.Parse(yol); }
        catch { return null; }
    }

    public object ConvertBack(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => Avalonia.Data.BindingOperations.DoNothing;
}

/// <summary>Geniş pencerede marka sütunu görünür (giriş ekranı).</summary>
public class GenisEkranDonusturucu : IValueConverter
{
    /// <summary>
    /// The width at or above which the brand column appears. Both converters below read it, so
    /// changing it moves them together.
    /// </summary>
    public const double Esik = 900;
    public static readonly GenisEkranDonusturucu Ornek = new();

    /// <summary>
    /// Any non-double input counts as narrow.
    /// </summary>
    public object? Convert(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => value is double genislik && genislik >= Esik;

    public object ConvertBack(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => Avalonia.Data.BindingOperations.DoNothing;
}

/// <summary>Marka sütununun genişliği: geniş pencerede yarıya yakın, dar pencerede sıfır.</summary>
public class MarkaSutunGenisligiDonusturucu : IValueConverter
{
    public static readonly MarkaSutunGenisligiDonusturucu Ornek = new();

    /// <summary>
    /// At or above the threshold the column takes 45% of the width, so 900 gives 405 and 1200 gives
    /// 540. Below it, the column gets zero width.
    /// </summary>
    public object? Convert(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) =>
        value is double genislik && genislik >= GenisEkranDonusturucu.Esik
            ? new GridLength(genislik * 0.45)
            : new GridLength(0);

    public object ConvertBack(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => Avalonia.Data.BindingOperations.DoNothing;
}
