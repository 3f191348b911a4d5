/*
 * Builds the signed-in main screen. The constructor walks the menu definition, keeps only entries
 * whose permission and module checks pass, and lays them out as one flat list where each group
 * header is followed by its entries. Each kept entry is mapped to a page factory. Selecting an
 * entry, directly or through SecCommand, first closes any open record or chat on the page being
 * left, then calls that factory to build the new page. Messages reuse one cached instance while
 * the other pages are rebuilt per visit, and the institution logo loads in the background.
 */
using System.Collections.ObjectModel;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaRel.Desktop.Services;
using ObsaRel.Desktop.ViewModels.Kayit;
using ObsaRel.Desktop.ViewModels.Mesaj;
using ObsaRel.Desktop.ViewModels.Ayar;
using ObsaRel.Desktop.ViewModels.Crm;
using ObsaRel.Desktop.ViewModels.Katalog;
using ObsaRel.Desktop.ViewModels.Rapor;
using ObsaRel.Desktop.ViewModels.Yetki;
using ObsaRel.Shared.Dtos;

namespace ObsaRel.Desktop.ViewModels;

/// <summary>Oturum açıkken ana ekran: yetki ve modüle göre süzülen yan menü, seçilen sayfa, çıkış.</summary>
public partial class ShellViewModel : ObservableObject
{
    private readonly ApiClient _api;
    private readonly BildirimServisi _bildirim;
    private readonly GirisYanit _oturum;
    private readonly Action _cikis;
    /// <summary>
    /// Holds a factory only for entries that passed Gorunur, so the lookup made when an entry is
    /// selected never finds a hidden page.
    /// </summary>
    private readonly Dictionary<MenuOge, Func<ObservableObject>> _sayfalar = [];
    // Canlı olaylara abone olduğu için tek örnek: her ziyarette yenisi kurulsa eskiler de okundu bildirirdi.
    private MesajlarViewModel? _mesajlar;

    /// <summary>Başlıklar (MenuGrubu) ve altlarındaki girişler (MenuOge), sırasıyla.</summary>
    public ObservableCollection<object> Menu { get; } = [];

    [ObservableProperty]
    private MenuOge? _seciliOge;

    [ObservableProperty]
    private ObservableObject? _aktifSayfa;

    [ObservableProperty]
    private Bitmap? _logo;

    public ShellViewModel(ApiClient api, BildirimServisi bildirim, GuncellemeServisi guncelleme, GirisYanit oturum, Action cikis)
    {
        _api = api;
        _bildirim = bildirim;
        _oturum = oturum;
        _cikis = cikis;

        // MenuTanimi is an iterator, so each group and its factories are created here in order. A
        // group whose entries are all hidden adds no header, so the menu never shows an empty
        // heading.
        foreach (var (grup, ogeler) in MenuTanimi())
        {
            var gorunen = ogeler.Where(o => Gorunur(o.Oge)).ToList();
            if (gorunen.Count == 0) continue;
            Menu.Add(grup);
            foreach (var (oge, sayfa) in gorunen)
            {
                Menu.Add(oge);
                _sayfalar[oge] = sayfa;
            }
        }
        // Setting the first visible entry triggers OnSeciliOgeChanged, which builds the opening
        // page. If nothing is visible, SeciliOge stays null and AktifSayfa stays empty.
        SeciliOge = Menu.OfType<MenuOge>().FirstOrDefault();
        // This call is not awaited, so construction finishes at once. Logo fills in later, or
        // stays null if the download or decoding fails.
        _ = LogoYukleAsync();
    }

    /// <summary>Menü: her girişin izin ön eki, modülü ve sayfasını kuran işlev.</summary>
    private IEnumerable<(MenuGrubu, List<(MenuOge Oge, Func<ObservableObject> Sayfa)>)> MenuTanimi()
    {
        // This is the session's permission list, passed unchanged to each page below that takes
        // one.
        var izinler = _oturum.Izinler;
        yield return (new MenuGrubu("CRM"),
        [
            (new MenuOge("Başvuru Havuzu", "Basvurular", Ikon.Basvuru, "Crm"),
                () => new BasvurularViewModel(_api, _bildirim, izinler))
        ]);
        yield return (new MenuGrubu("KAYIT"),
        [
            (new MenuOge("Öğrenciler", "Ogrenciler", Ikon.Ogrenci, "Kayit"), () => new OgrencilerViewModel(_api, izinler)),
            (new MenuOge("Tahsilat", "Odemeler", Ikon.Tahsilat, "Odeme"), () => new TahsilatViewModel(_api))
        ]);
        yield return (new MenuGrubu("KATALOG"),
        [
            (new MenuOge("Katalog", "Katalog", Ikon.Katalog, "Katalog"), () => new KatalogViewModel(_api, izinler))
        ]);
        yield return (new MenuGrubu("RAPORLAR"),
        [
            (new MenuOge("Raporlar", "Raporlar", Ikon.Rapor, "Rapor"), () => new RaporlarViewModel(_api, izinler))
        ]);
        yield return (new MenuGrubu("İLETİŞİM"),
        [
            (new MenuOge("Mesajlar", "Mesajlar", Ikon.Mesaj, "Mesaj"),
                () => _mesajlar ??= new MesajlarViewModel(_api, _bildirim, _oturum.KullaniciId))
        ]);
        yield return (new MenuGrubu("İNSAN KAYNAKLARI"),
        [
            (new MenuOge("Personel ve İzinler", "Ik", Ikon.Ik, "Ik"),
                () => new PlaceholderViewModel("Personel ve İzinler", "İnsan kaynakları sayfası henüz hazır değil."))
        ]);
        yield return (new MenuGrubu("YÖNETİM"),
        [
            (new MenuOge("Kullanıcılar ve Roller", "Yetki", Ikon.Yetki), () => new YetkiViewModel(_api)),
            (new MenuOge("Veri Aktarımı", "Aktarim", Ikon.Aktarim, "Aktarim"), () => new AktarimViewModel(_api)),
            (new MenuOge("Sistem Günlükleri", "Denetim", Ikon.Denetim), () => new DenetimViewModel(_api)),
            (new MenuOge("Ayarlar", "Ayarlar", Ikon.Ayarlar), () => new AyarlarViewModel(_api, izinler))
        ]);
        // Kurum yönetimi yalnız satıcı kurumunun kullanıcılarına; modül lisansına bağlı değil.
        if (_oturum.SaticiMi)
            yield return (new MenuGrubu("PLATFORM"),
            [
                (new MenuOge("Kurumlar", "Platform", Ikon.Platform), () => new PlatformViewModel(_api))
            ]);
    }

    /// <summary>Bir izin anahtarı ön ekle başlıyorsa ve modül lisanslıysa (boş liste: tümü) görünür.</summary>
    private bool Gorunur(MenuOge oge) =>
        _oturum.Izinler.Any(i => i.StartsWith(oge.IzinOnEki))
        && (oge.Modul is null || _oturum.Moduller.Count == 0 || _oturum.Moduller.Contains(oge.Modul));

    /// <summary>
    /// Runs after SeciliOge has changed but before AktifSayfa is replaced, so the two checks below
    /// still see the page being left. Clearing their selection there is what stops that page from
    /// treating a record or chat as open. A null value, or one without a factory, leaves the
    /// current page showing.
    /// </summary>
    partial void OnSeciliOgeChanged(MenuOge? value)
    {
        // Başvurular her ziyarette yeniden kurulur (listeler taze gelsin); bırakılan sayfanın açık kaydı kapatılır.
        if (AktifSayfa is BasvurularViewModel eski) eski.Secilen = null;
        // Bırakılan Mesajlar'ın açık sohbeti de kapanır: açık sohbete gelen mesaj okundu sayılır.
        if (AktifSayfa is MesajlarViewModel mesajlar) mesajlar.SecilenKisi = null;
        // Each call runs the factory again, so pages other than Mesajlar arrive as new instances,
        // while Mesajlar returns the instance kept in _mesajlar.
        if (value is not null && _sayfalar.TryGetValue(value, out var sayfa)) AktifSayfa = sayfa();
    }

    /// <summary>
    /// Gives menu buttons a command that takes their MenuOge. Choosing the entry already selected
    /// does nothing, since the generated setter skips equal values and no change callback runs.
    /// </summary>
    [RelayCommand]
    private void Sec(MenuOge oge) => SeciliOge = oge;

    [RelayCommand]
    private void Cikis()
    {
        if (_mesajlar is not null) _mesajlar.SecilenKisi = null;   // çıkışta da açık sohbet kapanır
        // Runs the logout action supplied by the constructor's caller, after the open chat has
        // been closed.
        _cikis();
    }

    private async Task LogoYukleAsync()
    {
        // A failed request and an empty body are both treated as having no logo.
        var sonuc = await _api.DownloadAsync("/api/ayarlar/kurum/logo");
        if (!sonuc.Ok || sonuc.Veri!.Length == 0) return;
        try { Logo = new Bitmap(new MemoryStream(sonuc.Veri)); }
        catch { /* bozuk resim: logosuz devam */ }
    }

    /// <summary>Menü simgeleri (SVG yolları, GeometriDonusturucu ile çizilir).</summary>
    private static class Ikon
    {
        /// <summary>
        /// Each constant is path data bound through GeometriDonusturucu. That converter yields null
        /// for text it cannot parse, so a bad path leaves the entry without an icon rather than
        /// throwing.
        /// </summary>
        public const string Basvuru = "M3 4h18l-7 8.5V19l-4 2v-8.5L3 4z";
        public const string Ogrenci = "M12 3 1 9l11 6 9-4.91V17h2V9L12 3zM5 13.18v4L12 21l7-3.82v-4L12 17l-7-3.82z";
        public const string Tahsilat = "M3 6h18v12H3V6zm2 2v8h14V8H5zm7 1.5a2.5 2.5 0 1 1 0 5 2.5 2.5 0 0 1 0-5zM6 9h2v2H6V9zm10 4h2v2h-2v-2z";
        public const string Mesaj = "M4 4h16c1.1 0 2 .9 2 2v10c0 1.1-.9 2-2 2H7l-5 4V6c0-1.1.9-2 2-2zm2 5v2h12V9H6zm0 4v2h8v-2H6z";
        public const string Platform = "M3 21V8l9-5 9 5v13h-7v-5h-4v5H3zm4-9h2v-2H7v2zm0 4h2v-2H7v2zm8-4h2v-2h-2v2zm0 4h2v-2h-2v2z";
        public const string Katalog = "M3 3h9l9 9-9 9-9-9V3zm4.5 2.5a2 2 0 1 0 0 4 2 2 0 0 0 0-4z";
        public const string Rapor = "M4 20V10h4v10H4zm6 0V4h4v16h-4zm6 0v-7h4v7h-4zM2 22v-2h20v2H2z";
        public const string Yetki = "M12 2 4 5v6c0 5 3.4 9.7 8 11 4.6-1.3 8-6 8-11V5l-8-3zm0 5a2.5 2.5 0 1 1 0 5 2.5 2.5 0 0 1 0-5zm0 7c2 0 4.5 1 4.5 2.5V17a7.5 7.5 0 0 1-9 0v-.5C7.5 15 10 14 12 14z";
        public const string Aktarim = "M5 3h9l5 5v6h-2V9h-4V5H5v14h6v2H5a2 2 0 0 1-2-2V5a2 2 0 0 1 2-2zM17 13l4 4-4 4v-3h-5v-2h5v-3z";
        public const string Denetim = "M6 2h9l5 5v15H6V2zm2 2v16h10V8h-4V4H8zm2 7h6v2h-6v-2zm0 4h6v2h-6v-2z";
        public const string Ayarlar = "M10.1 4.0L10.2 1.1 13.8 1.1 13.9 4.0 16.3 5.0 18.4 3.1 20.9 5.6 19.0 7.7 20.0 10.1 22.9 10.2 22.9 13.8 20.0 13.9 19.0 16.3 20.9 18.4 18.4 20.9 16.3 19.0 13.9 20.0 13.8 22.9 10.2 22.9 10.1 20.0 7.7 19.0 5.6 20.9 3.1 18.4 5.0 16.3 4.0 13.9 1.1 13.8 1.1 10.2 4.0 10.1 5.0 7.7 3.1 5.6 5.6 3.1 7.7 5.0zM12 8.5a3.5 3.5 0 1 0 0 7 3.5 3.5 0 0 0 0-7z";
        public const string Ik = "M16 11c1.66 0 2.99-1.34 2.99-3S17.66 5 16 5c-1.66 0-3 1.34-3 3s1.34 3 3 3zm-8 0c1.66 0 2.99-1.34 2.99-3S9.66 5 8 5C6.34 5 5 6.34 5 8s1.34 3 3 3zm0 2c-2.33 0-7 1.17-7 3.5V19h14v-2.5c0-2.33-4.67-3.5-7-3.5zm8 0c-.29 0-.62.02-.97.05 1.16.84 1.97 1.97 1.97 3.45V19h6v-2.5c0-2.33-4.67-3.5-7-3.5z";
    }
}
