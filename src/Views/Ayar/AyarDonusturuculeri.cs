/*
 * Provides two display converters for the settings screen. One picks an announcement's dot colour,
 * and the other looks up a custom field type's label in AyarlarViewModel.TipSecenekleri. Neither
 * writes back to the source.
 */
using Avalonia.Media;
using ObsaRel.Shared.Duyurular;
using ObsaRel.Desktop.ViewModels.Ayar;

namespace ObsaRel.Desktop.Views.Ayar;

/// <summary>Duyuru türüne göre nokta rengi: bilgi mavi, uyarı turuncu, kritik kırmızı.</summary>
public class DuyuruRenkDonusturucu : Avalonia.Data.Converters.IValueConverter
{
    public static readonly DuyuruRenkDonusturucu Ornek = new();

    /// <summary>
    /// Any value other than Uyari or Kritik, null included, falls to the blue default.
    /// </summary>
    public object? Convert(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => new SolidColorBrush(Color.Parse(value switch
        {
            DuyuruTuru.Uyari => "#D97706",
            DuyuruTuru.Kritik => "#E5484D",
            _ => "#3B82F6"
        }));

    public object ConvertBack(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => Avalonia.Data.BindingOperations.DoNothing;
}

/// <summary>Özel alan tipinin ekrandaki adı: ayarlardaki tip seçeneğinin etiketi.</summary>
public class OzelAlanTipAdDonusturucu : Avalonia.Data.Converters.IValueConverter
{
    public static readonly OzelAlanTipAdDonusturucu Ornek = new();

    /// <summary>
    /// Equals compares against the boxed value, so a type found in the list returns its label. A
    /// type missing from the list shows its ToString text, and null gives null.
    /// </summary>
    public object? Convert(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) =>
        AyarlarViewModel.TipSecenekleri.FirstOrDefault(t => Equals(t.Tip, value))?.Etiket ?? value?.ToString();

    public object ConvertBack(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => Avalonia.Data.BindingOperations.DoNothing;
}
