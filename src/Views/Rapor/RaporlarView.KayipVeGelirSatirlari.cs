/*
 * Builds, in code rather than markup, the visual trees for two kinds of report rows: a loss row
 * showing a reason beside a red count badge, and a monthly income row showing a month label, a
 * proportional bar and the formatted amount. Each factory returns a fresh control whose bindings
 * resolve only once the hosting items control gives it a row item as its DataContext.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using ObsaRel.Desktop.ViewModels.Rapor;
using ObsaRel.Shared.Rapor;
using System;

namespace ObsaRel.Desktop.Views.Rapor;

public partial class RaporlarView : UserControl
{
    private partial class Sablonlar
    {
        /// <summary>
        /// The star column gives the reason text all remaining width, while the Auto column sizes
        /// the badge to its count and keeps it at the right edge.
        /// </summary>
        public static Control KayipSatiriOlustur()
        {
            var border = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(2, 7, 2, 7)
            };
            // Bound as a resource observable rather than read once, so the divider brush follows
            // theme changes; it resolves only after the border joins a tree where the KenarFirca
            // resource is visible.
            border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("KenarFirca"));

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto")
            };
            border.Child = grid;

            var adText = new TextBlock
            {
                FontSize = 12.5,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(adText, 0);
            // Relative binding against the row item, which here is expected to expose Neden.
            adText.Bind(TextBlock.TextProperty, new Binding(nameof(KayipSatiri.Neden)));
            grid.Children.Add(adText);

            var badge = new Border
            {
                Background = new ImmutableSolidColorBrush(0xFFE5484D),
                CornerRadius = new CornerRadius(9),
                Padding = new Thickness(9, 1, 9, 1)
            };
            Grid.SetColumn(badge, 1);
            grid.Children.Add(badge);

            var sayiText = new TextBlock
            {
                FontSize = 11,
                Foreground = Brushes.White,
                FontWeight = FontWeight.Bold
            };
            // The count is shown through default conversion to text with no format, unlike the
            // amount in the income row.
            sayiText.Bind(TextBlock.TextProperty, new Binding(nameof(KayipSatiri.Sayi)));
            badge.Child = sayiText;

            return border;
        }

        public static Control AylikGelirSatiriOlustur()
        {
            // Fixed outer column widths keep the bar column the same width and position in every
            // row, so bar lengths can be compared across months whatever the label length.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("70,*,110"),
                Margin = new Thickness(0, 5, 0, 5)
            };

            var ayText = new TextBlock
            {
                FontSize = 12.5,
                Opacity = 0.75,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(ayText, 0);
            ayText.Bind(TextBlock.TextProperty, new Binding(nameof(AylikGelir.Ay)));
            grid.Children.Add(ayText);

            var bar = new ProgressBar
            {
                Minimum = 0,
                Height = 10,
                CornerRadius = new CornerRadius(5),
                Foreground = new ImmutableSolidColorBrush(0xFF0E9488)
            };
            Grid.SetColumn(bar, 1);
            // Row DataContext is the month, so the maximum is read from the enclosing
            // ItemsControl's view model, giving every row one shared scale. With a maximum of 2000,
            // a month of 500 fills a quarter of the bar and the largest month fills it
            // completely.
            bar.Bind(ProgressBar.MaximumProperty, new Binding("DataContext." + nameof(RaporlarViewModel.AyMax))
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            });
            // The bar and the right-hand label both bind Tutar, so they always show the same
            // amount.
            bar.Bind(ProgressBar.ValueProperty, new Binding(nameof(AylikGelir.Tutar)));
            grid.Children.Add(bar);

            var degerText = new TextBlock
            {
                FontSize = 12.5,
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(degerText, 2);
            // N2 uses the current culture's grouping and two decimals, so 1234.5 shows as 1,234.50
            // ₺ under an English culture.
            degerText.Bind(TextBlock.TextProperty, new Binding(nameof(AylikGelir.Tutar))
            {
                StringFormat = "{0:N2} ₺"
            });
            grid.Children.Add(degerText);

            return grid;
        }
    }
}
