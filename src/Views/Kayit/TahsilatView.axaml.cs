namespace ObsaRel.Desktop.Views.Kayit;
using Avalonia.Controls;
using Avalonia.Media;

public partial class TahsilatView : UserControl
{
    public TahsilatView()
    {
        InitializeComponent();
    }
}

/// <summary>Borç bucket'ına göre badge rengi.</summary>
public class VadeRenkDonusturucu : Avalonia.Data.Converters.IValueConverter
{
    /// <summary>
    /// One shared stateless instance, referenced from XAML through x:Static.
    /// </summary>
    public static readonly VadeRenkDonusturucu Ornek = new();

    public object? Convert(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture)
    {
        // A true Gecikti flag counts as overdue. Otherwise the match is case-sensitive: any value
        // that is not a string containing "Geciken", null included, gets the amber brush.
        var bucket = value is true ? "Geciken" : value as string ?? "";
        return bucket.Contains("Geciken")
            ? new SolidColorBrush(Color.Parse("#EF4444"))
            : new SolidColorBrush(Color.Parse("#F59E0B"));
    }

    /// <summary>
    /// One-way only. DoNothing leaves the bound source unchanged.
    /// </summary>
    public object ConvertBack(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => Avalonia.Data.BindingOperations.DoNothing;
}

/// <summary>Öğrenci adından avatar harfi (ilk harf).</summary>
public class BasHarfDonusturucu : Avalonia.Data.Converters.IValueConverter
{
    public static readonly BasHarfDonusturucu Ornek = new();

    public object? Convert(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture)
    {
        var ad = value as string ?? "";
        // Empty or non-string input shows "?" so the avatar circle is never blank.
        return ad.Length > 0 ? ad[0].ToString() : "?";
    }

    public object ConvertBack(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => Avalonia.Data.BindingOperations.DoNothing;
}

/// <summary>Sıfırdan büyük tutar görünür (kalan ve borç rozetleri).</summary>
public class PozitifDonusturucu : Avalonia.Data.Converters.IValueConverter
{
    public static readonly PozitifDonusturucu Ornek = new();

    public object? Convert(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => value is decimal tutar && tutar > 0;

    public object ConvertBack(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => Avalonia.Data.BindingOperations.DoNothing;
}

/// <summary>Tahsilat sayfasının adlandırdığı yerde ortak SVG yolu dönüştürücüsü.</summary>
public class GeometriDonusturucu : Views.GeometriDonusturucu
{
    public static new readonly GeometriDonusturucu Ornek = new();
}
