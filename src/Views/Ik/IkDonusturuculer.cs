/*
 * Provides display converters for leave records: the leave type label, and the approval state's
 * badge colour and text. An unknown leave type shows an empty label. Any approval state other than
 * Onaylandi or Reddedildi, null included, shows as pending in amber.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using ObsaRel.Shared.Ik;

namespace ObsaRel.Desktop.Views.Ik;

/// <summary>İzin türünün ekrandaki adı.</summary>
public class IzinTurAdDonusturucu : IValueConverter
{
    public static readonly IzinTurAdDonusturucu Ornek = new();

    public object? Convert(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => value switch
    {
        IzinTuru.Yillik => "Yıllık",
        IzinTuru.Mazeret => "Mazeret",
        IzinTuru.Rapor => "Rapor",
        IzinTuru.Ucretsiz => "Ücretsiz",
        _ => ""
    };

    public object ConvertBack(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => Avalonia.Data.BindingOperations.DoNothing;
}

/// <summary>Onay durumunun rozet rengi.</summary>
public class OnayRenkDonusturucu : IValueConverter
{
    public static readonly OnayRenkDonusturucu Ornek = new();

    /// <summary>
    /// Reddedildi uses #EF4444 here, unlike the #E5484D red used by the import and announcement
    /// converters.
    /// </summary>
    public object? Convert(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => new SolidColorBrush(Color.Parse(value switch
    {
        OnayDurumu.Onaylandi => "#1FA855",
        OnayDurumu.Reddedildi => "#EF4444",
        _ => "#F59E0B"
    }));

    public object ConvertBack(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => Avalonia.Data.BindingOperations.DoNothing;
}

/// <summary>Onay durumunun rozet metni.</summary>
public class OnayAdDonusturucu : IValueConverter
{
    public static readonly OnayAdDonusturucu Ornek = new();

    /// <summary>
    /// Its cases mirror OnayRenkDonusturucu, so a new state needs adding to both to keep colour and
    /// text in step.
    /// </summary>
    public object? Convert(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => value switch
    {
        OnayDurumu.Onaylandi => "Onaylandı",
        OnayDurumu.Reddedildi => "Reddedildi",
        _ => "Bekliyor"
    };

    public object ConvertBack(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => Avalonia.Data.BindingOperations.DoNothing;
}
