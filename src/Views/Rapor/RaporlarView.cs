using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using ObsaRel.Desktop.ViewModels.Rapor;
using ObsaRel.Shared.Dtos;
using ObsaRel.Shared.Kayit;
using ObsaRel.Shared.Rapor;

namespace ObsaRel.Desktop.Views.Rapor;

public partial class RaporlarView : UserControl
{
    public RaporlarView()
    {
        // Builds the code-built layout (RaporlarView.Yerlesim.cs); child controls exist only after this call.
        InitializeComponent();
    }

    // Row templates the tabs name, each a fresh tree from the builders in the other files.
    private static Control SubeSablonu(SubeDto _, INameScope __) => BuildTextItem();
    private static Control KurumSablonu(KurumDto _, INameScope __) => BuildTextItem();
    private static Control PerformansSatiriSablonu(PerformansSatiri _, INameScope __) => Sablonlar.PerformansKartiOlustur();
    private static Control HuniSatiriSablonu(HuniSatiri _, INameScope __) => Sablonlar.HuniSatiriOlustur();
    private static Control KaynakSatiriSablonu(KaynakSatiri _, INameScope __) => Sablonlar.KaynakSatiriOlustur();
    private static Control KayipSatiriSablonu(KayipSatiri _, INameScope __) => Sablonlar.KayipSatiriOlustur();
    private static Control AylikGelirSablonu(AylikGelir _, INameScope __) => Sablonlar.AylikGelirSatiriOlustur();
    private static Control YenilemeFirsatiSablonu(YenilemeFirsatiDto _, INameScope __) => YenilemeSatiriOlustur();

    /// <summary>
    /// One certificate row per certifying institution: the name takes the star column and the four
    /// counts sit in fixed 90-unit columns, right-aligned under the headers of SertifikaSekmesi.
    /// </summary>
    private static Control SertifikaSatiriSablonu(SertifikaSatiri _, INameScope __)
    {
        var satir = new Border { BorderThickness = new Thickness(0, 0, 0, 1), Padding = new Thickness(0, 7, 0, 7) };
        satir.Bind(Border.BorderBrushProperty, satir.GetResourceObservable("KenarFirca"));
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,90,90,90,90") };
        satir.Child = grid;

        var sutunlar = new[] { nameof(SertifikaSatiri.Kurum), nameof(SertifikaSatiri.Bekliyor),
            nameof(SertifikaSatiri.Tamamlandi), nameof(SertifikaSatiri.Basildi), nameof(SertifikaSatiri.TeslimEdildi) };
        for (var i = 0; i < sutunlar.Length; i++)
        {
            var metin = new TextBlock
            {
                FontSize = 13,
                HorizontalAlignment = i == 0 ? HorizontalAlignment.Stretch : HorizontalAlignment.Right,
                [!TextBlock.TextProperty] = new Binding(sutunlar[i])
            };
            // Name in semi-bold, waiting count amber, delivered count green and bold.
            if (i == 0) metin.FontWeight = FontWeight.SemiBold;
            if (i == 1) metin.Foreground = new ImmutableSolidColorBrush(0xFFD97706);
            if (i == 4) { metin.FontWeight = FontWeight.Bold; metin.Foreground = new ImmutableSolidColorBrush(0xFF1FA855); }
            Grid.SetColumn(metin, i);
            grid.Children.Add(metin);
        }
        return satir;
    }
}
