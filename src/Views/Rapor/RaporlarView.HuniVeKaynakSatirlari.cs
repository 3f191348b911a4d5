namespace ObsaRel.Desktop.Views.Rapor {
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Markup.Xaml;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Media;
    using Avalonia.Media.Immutable;
    using Avalonia.Data;
    using Avalonia.Layout;
    using Avalonia.Controls.Primitives;
    using Avalonia.Data.Converters;
    using ObsaRel.Shared.Rapor;
    using ObsaRel.Desktop.ViewModels.Rapor;
    
    
    public partial class RaporlarView : UserControl {
        
        private partial class Sablonlar {
            
            /// <summary>
            /// Builds one funnel row for a HuniSatiri item. The columns are a 90 px label, a
            /// star-width bar and fixed 36 px and 44 px figure columns, so the bars line up across
            /// rows.
            /// </summary>
            public static Control HuniSatiriOlustur() {
                var grid = new Grid {
                    ColumnDefinitions = new ColumnDefinitions {
                        new ColumnDefinition(new GridLength(90, GridUnitType.Pixel)),
                        new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(36, GridUnitType.Pixel)),
                        new ColumnDefinition(new GridLength(44, GridUnitType.Pixel)),
                    },
                    Margin = new Thickness(0, 5, 0, 5),
                };

                var adText = new TextBlock {
                    [Grid.ColumnProperty] = 0,
                    [!TextBlock.TextProperty] = new Binding(nameof(HuniSatiri.Baslik)),
                    FontSize = 12.5,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                grid.Children.Add(adText);

                // The fill is Sayi over Toplam, so a row with Toplam 200 and Sayi 50 fills a
                // quarter of the bar. The bar colour comes from each row's Renk.
                var bar = new ProgressBar {
                    [Grid.ColumnProperty] = 1,
                    Minimum = 0,
                    [!RangeBase.MaximumProperty] = new Binding(nameof(HuniSatiri.Toplam)),
                    [!RangeBase.ValueProperty] = new Binding(nameof(HuniSatiri.Sayi)),
                    Height = 9,
                    CornerRadius = new CornerRadius(4),
                    [!TemplatedControl.ForegroundProperty] = new Binding(nameof(HuniSatiri.Renk)),
                };
                grid.Children.Add(bar);

                var sayiText = new TextBlock {
                    [Grid.ColumnProperty] = 2,
                    [!TextBlock.TextProperty] = new Binding(nameof(HuniSatiri.Sayi)),
                    FontSize = 12.5,
                    FontWeight = FontWeight.Bold,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                grid.Children.Add(sayiText);

                // Yuzde is shown exactly as bound, with no StringFormat, so any percent sign or
                // rounding must come from the item. The dynamic resource keeps the muted brush in
                // step with theme changes.
                var oranText = new TextBlock {
                    [Grid.ColumnProperty] = 3,
                    [!TextBlock.TextProperty] = new Binding(nameof(HuniSatiri.Yuzde)),
                    FontSize = 11,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Center,
                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SolukMetinFirca"),
                };
                grid.Children.Add(oranText);

                return grid;
            }
            
            /// <summary>
            /// Builds one lead-source row for a KaynakSatiri item. Only the bottom edge is drawn,
            /// which leaves one separator line between rows.
            /// </summary>
            public static Control KaynakSatiriOlustur() {
                var border = new Border {
                    [!Border.BorderBrushProperty] = new DynamicResourceExtension("KenarFirca"),
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    Padding = new Thickness(2, 7),
                };

                // The star column gives the name the leftover width, and the Auto column keeps
                // both badges at full size on the right.
                var grid = new Grid {
                    ColumnDefinitions = new ColumnDefinitions {
                        new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                    },
                };
                border.Child = grid;

                // Long source names end in an ellipsis instead of pushing the badges or being cut
                // off mid-character.
                var adText = new TextBlock {
                    [Grid.ColumnProperty] = 0,
                    [!TextBlock.TextProperty] = new Binding(nameof(KaynakSatiri.Kaynak)),
                    FontSize = 12.5,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                };
                grid.Children.Add(adText);

                var stack = new StackPanel {
                    [Grid.ColumnProperty] = 1,
                    Orientation = Orientation.Horizontal,
                    Spacing = 6,
                };
                grid.Children.Add(stack);

                var basvuruBorder = new Border {
                    [!Border.BorderBrushProperty] = new DynamicResourceExtension("KenarFirca"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(7),
                    Padding = new Thickness(7, 1),
                };
                // A Basvuru of 12 displays as "12 başvuru".
                basvuruBorder.Child = new TextBlock {
                    [!TextBlock.TextProperty] = new Binding(nameof(KaynakSatiri.Basvuru)) { StringFormat = "{0} başvuru" },
                    FontSize = 10.5,
                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SolukMetinFirca"),
                };
                stack.Children.Add(basvuruBorder);

                // This is the same fixed green as the KAYIT figure on the performance card. Being
                // a literal rather than a theme resource, it ignores theme changes.
                var kayitBorder = new Border {
                    Background = new ImmutableSolidColorBrush(0xFF1FA855),
                    CornerRadius = new CornerRadius(7),
                    Padding = new Thickness(7, 1),
                };
                // Kayit 5 displays as "5 kayıt". The white text relies on the fixed green
                // background for contrast.
                kayitBorder.Child = new TextBlock {
                    [!TextBlock.TextProperty] = new Binding(nameof(KaynakSatiri.Kayit)) { StringFormat = "{0} kayıt" },
                    FontSize = 10.5,
                    Foreground = Brushes.White,
                    FontWeight = FontWeight.DemiBold,
                };
                stack.Children.Add(kayitBorder);

                return border;
            }
        }
    }
}
