/*
 * Builds the Katalog module's sub-screens from the user's permission strings and starts loading
 * their data. The price list is always created. Kurumlar and Egitimler are created together, and
 * Subeler is created separately. Each visibility flag is true exactly when its view model exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaRel.Desktop.Services;

namespace ObsaRel.Desktop.ViewModels.Katalog;

/// <summary>Katalog modülü — Fiyat listesi / Kurumlar / Eğitimler alt sekmeleri.</summary>
public class KatalogViewModel : ObservableObject
{
    public FiyatListesiViewModel FiyatListesi { get; }
    /// <summary>Kurum / eğitim kataloğu ekranları — Katalog.Duzenle izni gerektirir.</summary>
    public KurumlarViewModel? Kurumlar { get; }
    public EgitimlerViewModel? Egitimler { get; }
    public SubelerViewModel? Subeler { get; }
    /// <summary>
    /// Egitimler is only created together with Kurumlar, so this flag also tells whether Kurumlar
    /// exists.
    /// </summary>
    public bool YonetimGorunur => Egitimler != null;

    /// <summary>Şubeler alt sekmesi — Ayarlar.KurumOzellestir izniyle görünür.
    /// Şube yönetimi Katalog'da: kurum bilgisi zaten orada.</summary>
    public bool SubelerGorunur => Subeler != null;

    public KatalogViewModel(ApiClient api, List<string> izinler)
    {
        FiyatListesi = new FiyatListesiViewModel(api);

        // This is a prefix match, so any permission that begins with "Katalog.Duzenle" turns on
        // the management tabs.
        if (izinler.Any(i => i.StartsWith("Katalog.Duzenle")))
        {
            Kurumlar = new KurumlarViewModel(api);
            // Egitimler gets the same collection instance that Kurumlar fills, so it sees every
            // reload Kurumlar does.
            Egitimler = new EgitimlerViewModel(api, Kurumlar.Liste);
        }

        if (izinler.Any(i => i.StartsWith("Ayarlar.KurumOzellestir")))
        {
            Subeler = new SubelerViewModel(api);
        }

        // The constructor does not wait for loading, so the screens appear first and fill in as
        // each request finishes.
        _ = YukleAsync();
    }

    /// <summary>
    /// Loads run one after another, so Kurumlar.Liste is filled before Egitimler loads.
    /// </summary>
    private async Task YukleAsync()
    {
        await FiyatListesi.YukleAsync();
        if (Kurumlar != null) await Kurumlar.YukleAsync();
        if (Egitimler != null) await Egitimler.YukleAsync();
        if (Subeler != null) await Subeler.YukleAsync();
    }
}
