/*
 * Maps an import row's result to a badge brush. Both planned and completed additions show green
 * and skipped rows show amber. Every other value, null included, shows red.
 */
using Avalonia.Media;
using ObsaRel.Shared.Aktarim;

namespace ObsaRel.Desktop.Converters;

/// <summary>Aktarım satırının sonucuna göre rozet rengi (özet rozetlerinin renkleri).</summary>
public class AktarimDurumRenkDonusturucu : Avalonia.Data.Converters.IValueConverter
{
    public static readonly AktarimDurumRenkDonusturucu Ornek = new();

    public object? Convert(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => new SolidColorBrush(Color.Parse(value switch
        {
            AktarimSatirDurumu.Eklenecek or AktarimSatirDurumu.Eklendi => "#1FA855",
            AktarimSatirDurumu.Atlandi => "#D97706",
            _ => "#E5484D"
        }));

    /// <summary>
    /// One-way only: a value coming back from the view leaves the source untouched.
    /// </summary>
    public object ConvertBack(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => Avalonia.Data.BindingOperations.DoNothing;
}
