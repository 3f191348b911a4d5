using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace ObsaRel.Desktop.Views.Kayit
{
    public partial class OgrencilerView : UserControl
    {
        private partial class Sablonlar
        {
            /// <summary>Öğrenci listesi satırı.</summary>
            public static Control OgrenciSatiri()
            {
                // Built in code on every template use. All bindings resolve against the row's
                // student item.
                var satir = new Grid();
                // The middle star column takes the leftover width. This lets long names trim
                // instead of pushing the right-hand badges out.
                satir.ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto");
                satir.Margin = new Thickness(2, 3, 2, 3);

                // Round badge with the initials
                var rozet = new Border();
                satir.Children.Add(rozet);
                Grid.SetColumn(rozet, 0);
                rozet.Width = 38;
                rozet.Height = 38;
                // Half of the 38 width and height, so the badge is a full circle.
                rozet.CornerRadius = new CornerRadius(19);
                // The ! indexer binds to the dynamic resource, so the badge follows theme changes.
                rozet[!Border.BackgroundProperty] = new DynamicResourceExtension("VurguFirca");
                rozet.VerticalAlignment = VerticalAlignment.Center;

                var basHarf = new TextBlock();
                rozet.Child = basHarf;
                basHarf[!TextBlock.TextProperty] = new Binding("AdSoyad")
                {
                    Converter = BasHarfDonusturucu.Ornek
                };
                basHarf.FontWeight = FontWeight.Bold;
                basHarf.FontSize = 15;
                basHarf.Foreground = Brushes.White;
                basHarf.HorizontalAlignment = HorizontalAlignment.Center;
                basHarf.VerticalAlignment = VerticalAlignment.Center;

                // Name and phone
                var bilgi = new StackPanel();
                satir.Children.Add(bilgi);
                Grid.SetColumn(bilgi, 1);
                bilgi.Margin = new Thickness(10, 0, 6, 0);
                bilgi.VerticalAlignment = VerticalAlignment.Center;
                bilgi.Spacing = 1;

                var ad = new TextBlock();
                bilgi.Children.Add(ad);
                ad[!TextBlock.TextProperty] = new Binding("AdSoyad");
                ad.FontWeight = FontWeight.SemiBold;
                ad.FontSize = 13.5;
                // Trimming works only because the star column limits the width.
                ad.TextTrimming = TextTrimming.CharacterEllipsis;

                var telefon = new TextBlock();
                bilgi.Children.Add(telefon);
                telefon[!TextBlock.TextProperty] = new Binding("Telefon");
                telefon.FontSize = 11;
                telefon[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SolukMetinFirca");

                // Record count and debt badge
                var sag = new StackPanel();
                satir.Children.Add(sag);
                Grid.SetColumn(sag, 2);
                sag.Spacing = 4;
                sag.HorizontalAlignment = HorizontalAlignment.Right;
                sag.VerticalAlignment = VerticalAlignment.Center;

                var kayitSayisi = new TextBlock();
                sag.Children.Add(kayitSayisi);
                // A count of 3 shows as "3 kayıt".
                kayitSayisi[!TextBlock.TextProperty] = new Binding("KayitSayisi")
                {
                    StringFormat = "{0} kayıt"
                };
                kayitSayisi.FontSize = 10;
                kayitSayisi.HorizontalAlignment = HorizontalAlignment.Right;
                kayitSayisi[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SolukMetinFirca");

                var borcRozeti = new Border();
                sag.Children.Add(borcRozeti);
                // ARGB with FF alpha, fully opaque. This brush is fixed and does not follow the
                // theme.
                borcRozeti.Background = new ImmutableSolidColorBrush(0xFFD97706);
                borcRozeti.CornerRadius = new CornerRadius(8);
                borcRozeti.Padding = new Thickness(7, 1, 7, 1);
                borcRozeti.HorizontalAlignment = HorizontalAlignment.Right;
                // Visibility and text both bind BakiyeBorc, so the badge only shows the value it
                // is hidden for.
                borcRozeti[!Visual.IsVisibleProperty] = new Binding("BakiyeBorc")
                {
                    Converter = PozitifDonusturucu.Ornek
                };

                var borc = new TextBlock();
                borcRozeti.Child = borc;
                // N0 drops decimals and uses the current culture's separators. For example, 1250.4
                // shows as "1,250 ₺" under en-US.
                borc[!TextBlock.TextProperty] = new Binding("BakiyeBorc")
                {
                    StringFormat = "{0:N0} ₺"
                };
                borc.FontSize = 9.5;
                borc.Foreground = Brushes.White;

                return satir;
            }

            /// <summary>Kayıt satırı (KayitSatiri.axaml).</summary>
            public static Control KayitOzetSatiri() => new KayitSatiri();

            /// <summary>Taksit satırı: vade, söz, ödenen / tutar.</summary>
            public static Control TaksitSatiri() =>
                TaksitSatiriOlustur("VadeTarihi", "OdemeSozuTarihi", "OdenenTutar", "Tutar");

            /// <summary>Ödeme geçmişi satırı.</summary>
            public static Control OdemeKaydiSatiri() => OdemeSatiriOlustur("Tarih", "Tutar", "Aciklama", "Kaynak");

            /// <summary>Ödeme yöntemi ve sertifika durumu seçenekleri.</summary>
            public static Control YontemSatiri() => MetinSatiriOlustur("Baslik");

            /// <summary>
            /// Same template as YontemSatiri. Both option types expose Baslik.
            /// </summary>
            public static Control SertifikaDurumSatiri() => MetinSatiriOlustur("Baslik");

            /// <summary>Birleştirilecek öğrenci seçeneği: ad ve telefon.</summary>
            public static Control BirlestirmeAdayiSatiri() => AdTelefonSablonu.Build(null)!;
        }
    }
}
