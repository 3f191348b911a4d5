using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using System;

namespace ObsaRel.Desktop.Views.Crm;

public partial class BasvurularView : UserControl
{
    private partial class XamlClosure_6
    {
        public static object Build_3(IServiceProvider serviceProvider)
        {
            return new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("AdSoyad")
            };
        }

        public static object Build_4(IServiceProvider serviceProvider)
        {
            return new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Ad")
            };
        }

        public static object Build_5(IServiceProvider serviceProvider)
        {
            return new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Durum")
            };
        }

        public static object Build_6(IServiceProvider serviceProvider)
        {
            return new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Kaynak")
            };
        }

        /// <summary>
        /// Option row. Both parts bind against the item's own data context.
        /// </summary>
        public static object Build_7(IServiceProvider serviceProvider)
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8
            };

            panel.Children.Add(new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Ad")
            });

            // Shown dimmed beside the name. FallbackValue makes it empty when Paket.Ucret cannot
            // be resolved, for example when Paket is null, so the parentheses never appear alone.
            // N0 groups digits with no decimals by the current culture, so 12500 can render as
            // "(12.500 ₺)".
            panel.Children.Add(new TextBlock
            {
                Opacity = 0.6,
                [!TextBlock.TextProperty] = new Binding("Paket.Ucret")
                {
                    StringFormat = "({0:N0} ₺)",
                    FallbackValue = ""
                }
            });

            return panel;
        }

        public static object Build_8(IServiceProvider serviceProvider)
        {
            // DynamicResourceExtension looks MesajBalonuFirca up at runtime, so the bubble colour
            // follows theme changes. Left alignment with MaxWidth 420 keeps short messages narrow
            // and makes long ones wrap instead of widening the list.
            var balon = new Border
            {
                [!Border.BackgroundProperty] = new DynamicResourceExtension("MesajBalonuFirca"),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(10, 7, 10, 7),
                Margin = new Thickness(0, 3, 0, 3),
                HorizontalAlignment = HorizontalAlignment.Left,
                MaxWidth = 420
            };

            var icerik = new StackPanel();
            balon.Child = icerik;

            icerik.Children.Add(new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Icerik"),
                TextWrapping = TextWrapping.Wrap,
                FontSize = 13
            });

            // The timestamp sits under the text in a smaller, faded font. For 5 March 2024 at
            // 09:07 the format gives "05.03.2024 09:07". HH is 24-hour, so 9 PM shows as 21.
            icerik.Children.Add(new TextBlock
            {
                FontSize = 10,
                Opacity = 0.55,
                Margin = new Thickness(0, 3, 0, 0),
                [!TextBlock.TextProperty] = new Binding("Tarih")
                {
                    StringFormat = "{0:dd.MM.yyyy HH:mm}"
                }
            });

            return balon;
        }
    }
}
