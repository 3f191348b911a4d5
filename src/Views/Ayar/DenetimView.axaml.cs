/*
 * Code-behind for a user control plus two one-way converters that turn a WebhookSonucu value into
 * a result badge's background brush and its label text.
 */
using Avalonia.Controls;
using Avalonia.Media;
using ObsaRel.Shared.Dtos;

namespace ObsaRel.Desktop.Views.Ayar
{
    public partial class DenetimView : UserControl
    {
        public DenetimView() => InitializeComponent();
    }

    /// <summary>Webhook isteğinin sonuç rozetinin zemini: işlenen yeşil, elle işlenen mavi, hatalı kırmızı.</summary>
    public class WebhookSonucRenkDonusturucu : Avalonia.Data.Converters.IValueConverter
    {
        /// <summary>
        /// One shared instance that bindings can reuse instead of creating their own.
        /// </summary>
        public static readonly WebhookSonucRenkDonusturucu Ornek = new();

        /// <summary>
        /// ImzaHatasi, null and any value without its own case all get the red brush; a new brush
        /// is parsed on every call.
        /// </summary>
        public object? Convert(object? value, System.Type targetType, object? parameter,
            System.Globalization.CultureInfo culture) => new SolidColorBrush(Color.Parse(value switch
            {
                WebhookSonucu.Islendi => "#1FA855",
                WebhookSonucu.YenidenIslendi => "#3B82F6",
                _ => "#E5484D"
            }));

        public object ConvertBack(object? value, System.Type targetType, object? parameter,
            System.Globalization.CultureInfo culture) => Avalonia.Data.BindingOperations.DoNothing;
    }

    /// <summary>Webhook isteğinin sonuç rozetinin yazısı.</summary>
    public class WebhookSonucAdDonusturucu : Avalonia.Data.Converters.IValueConverter
    {
        public static readonly WebhookSonucAdDonusturucu Ornek = new();

        /// <summary>
        /// Null or any value without its own case gets BOZUK MESAJ, not just a malformed message.
        /// </summary>
        public object? Convert(object? value, System.Type targetType, object? parameter,
            System.Globalization.CultureInfo culture) => value switch
            {
                WebhookSonucu.Islendi => "İŞLENDİ",
                WebhookSonucu.YenidenIslendi => "ELLE İŞLENDİ",
                WebhookSonucu.ImzaHatasi => "İMZA HATASI",
                _ => "BOZUK MESAJ"
            };

        /// <summary>
        /// DoNothing keeps the binding from writing the label back to the source.
        /// </summary>
        public object ConvertBack(object? value, System.Type targetType, object? parameter,
            System.Globalization.CultureInfo culture) => Avalonia.Data.BindingOperations.DoNothing;
    }
}
