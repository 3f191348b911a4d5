/*
 * Code-behind for a view plus two converters for its badges: one builds a new brush from a fixed
 * colour on each call, the other reuses an inherited initial-letter converter.
 */
using Avalonia.Controls;
using Avalonia.Media;

namespace ObsaRel.Desktop.Views.Ayar;

public partial class PlatformView : UserControl
{
    public PlatformView()
    {
        InitializeComponent();
    }
}

/// <summary>Kurum rozetinin rengi: aktif yeşil, pasif gri.</summary>
public class AktifRenkDonusturucu : Avalonia.Data.Converters.IValueConverter
{
    public static readonly AktifRenkDonusturucu Ornek = new();

    public object? Convert(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) =>
        new SolidColorBrush(Color.Parse(value is true ? "#22A06B" : "#9AA0A6"));

    public object ConvertBack(object? value, System.Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) => Avalonia.Data.BindingOperations.DoNothing;
}

/// <summary>Kurum kodundan rozet harfi (ilk harf; boşsa "?").</summary>
public class BasHarfDonusturucu : Kayit.BasHarfDonusturucu
{
    /// <summary>
    /// The new modifier hides the inherited Ornek, giving this subclass its own shared instance.
    /// </summary>
    public static new readonly BasHarfDonusturucu Ornek = new();
}
