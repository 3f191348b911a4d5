/*
 * Provides one-way converters for the messages page, built on a shared base whose ConvertBack
 * leaves the source alone. Most take a bool flag such as own-message, online or read, and only
 * true picks the first option, so false and null give the second. The brush converters look up
 * theme resources using the theme variant active when the conversion runs.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;

namespace ObsaRel.Desktop.Views.Mesaj;

/// <summary>Mesajlar sayfasının tek yönlü dönüştürücüleri için ortak taban; geri yönde kaynağa dokunmaz.</summary>
public abstract class TekYonluDonusturucu : IValueConverter
{
    public abstract object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture);

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        BindingOperations.DoNothing;

    /// <summary>Temadaki fırça (açık/koyu tema sözlüğünden de bulunur).</summary>
    protected static object? Firca(string anahtar) =>
        Application.Current is { } uygulama && uygulama.TryGetResource(anahtar, uygulama.ActualThemeVariant, out var f) ? f : null;
}

/// <summary>Kişi adından avatar harfi (ilk harf); boşsa "?".</summary>
public class BasHarfDonusturucu : Kayit.BasHarfDonusturucu
{
    /// <summary>
    /// The new modifier hides the base class's Ornek, so XAML in this namespace gets an instance of
    /// this type. The conversion itself comes entirely from Kayit.BasHarfDonusturucu.
    /// </summary>
    public static new readonly BasHarfDonusturucu Ornek = new();
}

/// <summary>Sıfırdan büyük sayı görünür (okunmamış rozeti).</summary>
public class PozitifDonusturucu : TekYonluDonusturucu
{
    public static readonly PozitifDonusturucu Ornek = new();

    /// <summary>
    /// Only a boxed int counts: 3 gives true, while 0, negatives or a long of 5 give false.
    /// </summary>
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is int sayi && sayi > 0;
}

/// <summary>Çevrimiçi noktası: yeşil, çevrimdışıysa gri.</summary>
public class CevrimiciRenkDonusturucu : TekYonluDonusturucu
{
    public static readonly CevrimiciRenkDonusturucu Ornek = new();
    /// <summary>
    /// The brushes are created once and shared by every bound dot rather than made per conversion.
    /// </summary>
    private static readonly IBrush Acik = new SolidColorBrush(Color.Parse("#22C55E"));
    private static readonly IBrush Kapali = new SolidColorBrush(Color.Parse("#94A3B8"));

    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? Acik : Kapali;
}

/// <summary>
/// Text counterpart of CevrimiciRenkDonusturucu: true reads online, and anything else reads
/// offline.
/// </summary>
public class CevrimiciAdDonusturucu : TekYonluDonusturucu
{
    public static readonly CevrimiciAdDonusturucu Ornek = new();

    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? "Çevrimiçi" : "Çevrimdışı";
}

/// <summary>Benim mesajım sağda, karşı tarafınki solda.</summary>
public class MesajHizaDonusturucu : TekYonluDonusturucu
{
    public static readonly MesajHizaDonusturucu Ornek = new();

    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? HorizontalAlignment.Right : HorizontalAlignment.Left;
}

/// <summary>Benim balonum temanın mesaj fırçasıyla, karşı tarafınki zemin rengiyle.</summary>
public class MesajRenkDonusturucu : TekYonluDonusturucu
{
    public static readonly MesajRenkDonusturucu Ornek = new();

    /// <summary>
    /// Gives null when there is no running Application or the key is missing from the resources.
    /// </summary>
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Firca(value is true ? "MesajBalonuFirca" : "ZeminFirca");
}

/// <summary>Gönderildi: tek tik; okundu: çift tik.</summary>
public class MesajTikDonusturucu : TekYonluDonusturucu
{
    public static readonly MesajTikDonusturucu Ornek = new();

    /// <summary>
    /// Only true gives the double tick; false and null both show a single tick.
    /// </summary>
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? "✓✓" : "✓";
}

/// <summary>
/// Uses full opacity for read ticks and 0.6 for unread ones, alongside MesajTikRenkDonusturucu,
/// which also gives unread ticks a faded brush.
/// </summary>
public class MesajTikSaydamDonusturucu : TekYonluDonusturucu
{
    public static readonly MesajTikSaydamDonusturucu Ornek = new();

    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? 1.0 : 0.6;
}

/// <summary>Okunan mesajın tiki vurgu renginde, okunmayanınki soluk.</summary>
public class MesajTikRenkDonusturucu : TekYonluDonusturucu
{
    public static readonly MesajTikRenkDonusturucu Ornek = new();

    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Firca(value is true ? "VurguFirca" : "SolukMetinFirca");
}

/// <summary>
/// Text for the tick, chosen from the same read flag as the other tick converters.
/// </summary>
public class MesajTikIpucuDonusturucu : TekYonluDonusturucu
{
    public static readonly MesajTikIpucuDonusturucu Ornek = new();

    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? "Okundu" : "İletildi";
}
