/*
 * Backs a settings screen that loads and edits organization settings, a logo, announcements,
 * lookup list items and custom field definitions through ApiClient calls. The constructor starts
 * four independent loads without awaiting them, so they can finish in any order, and each load
 * fills only its own properties and collections. Commands check their input, call one endpoint,
 * and on a failed result copy its Hata text into Durum. On success most of them reload the
 * affected data from the server instead of editing the collection locally. List and field loads
 * remember the selection they started for and drop answers that arrive after that selection has
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaRel.Desktop.Services;
using ObsaRel.Shared.Dtos;
using ObsaRel.Shared.Duyurular;
using ObsaRel.Shared.Listeler;
using ObsaRel.Shared.OzelAlan;
using ObsaRel.Shared.Platform;

namespace ObsaRel.Desktop.ViewModels.Ayar;

/// <summary>
/// ToString returns Etiket, so a control that renders the item as text shows the label and not the
/// record's default text with both members.
/// </summary>
public record TipSecenek(string Etiket, OzelAlanTipi Tip)
{
    public override string ToString() => Etiket;
}

public record DuyuruTurSecenek(string Etiket, DuyuruTuru Tur)
{
    public override string ToString() => Etiket;
}

public partial class AyarlarViewModel : ObservableObject
{
    private readonly ApiClient _api;

    /// <summary>
    /// Shared status line: validation messages, server errors and success notes from every section
    /// all overwrite this one value.
    /// </summary>
    [ObservableProperty] private string _durum;
    /// <summary>
    /// Raised only around the announcement publish, field add, logo upload and settings save calls.
    /// It is cleared right after the await, before the result is checked, so it also resets on
    /// failure.
    /// </summary>
    [ObservableProperty] private bool _mesgul;

    [ObservableProperty] private string _gorunenAd = "";
    [ObservableProperty] private string _vurguRenk = "";
    [ObservableProperty] private string _makbuzOnEk = "";
    [ObservableProperty] private string _iadeKesinti = "";
    [ObservableProperty] private string _kvkkMetni = "";
    /// <summary>
    /// Holds the decoded logo image. Assigning a new value, including null, disposes the previous
    /// bitmap through the OnLogoChanged overload below.
    /// </summary>
    [ObservableProperty] private Bitmap _logo;

    public bool LogoVar => Logo != null;

    /// <summary>
    /// LogoVar is computed from Logo, so its change has to be raised by hand whenever Logo changes.
    /// </summary>
    partial void OnLogoChanged(Bitmap value) => OnPropertyChanged(nameof(LogoVar));

    /// <summary>A replaced or removed logo releases its image memory.</summary>
    partial void OnLogoChanged(Bitmap oldValue, Bitmap newValue) => oldValue?.Dispose();

    // ── Duyurular ──
    public static IReadOnlyList<DuyuruTurSecenek> DuyuruTurleri { get; } =
    [
        new("Bilgi", DuyuruTuru.Bilgi),
        new("Uyarı", DuyuruTuru.Uyari),
        new("Kritik", DuyuruTuru.Kritik)
    ];

    /// <summary>
    /// Set once in the constructor. DuyurulariYukleAsync reads it and skips loading entirely when
    /// it is false.
    /// </summary>
    public bool DuyuruYonetGorunur { get; private set; }
    public ObservableCollection<DuyuruDto> Duyurular { get; } = [];
    public ObservableCollection<RolDto> DuyuruRolleri { get; } = [];
    [ObservableProperty] private string _duyuruBaslik = "";
    [ObservableProperty] private string _duyuruIcerik = "";
    /// <summary>
    /// Defaults to the first entry, Bilgi.
    /// </summary>
    [ObservableProperty] private DuyuruTurSecenek _duyuruTur = DuyuruTurleri[0];
    [ObservableProperty] private bool _yeniAlanZorunlu;
    [ObservableProperty] private OzelAlanTanimDto _secilenOzelAlan;
    [ObservableProperty] private RolDto _duyuruHedefRol;
    [ObservableProperty] private DateTimeOffset? _duyuruBitis;
    [ObservableProperty] private DuyuruDto _secilenDuyuru;

    // ── Listeler ──
    public static IReadOnlyList<ListeSecenek> ListeSecenekleri { get; } =
    [
        new("Vazgeçme nedenleri", "VazgecmeNedeni"),
        new("Belge türleri", "BelgeTuru"),
        new("Pozisyonlar", "Pozisyon")
    ];

    public ObservableCollection<ListeOgesiDto> ListeOgeleri { get; } = [];
    /// <summary>
    /// Starts on the first list, so ListeYukleAsync has a key to request before the user picks
    /// anything.
    /// </summary>
    [ObservableProperty] private ListeSecenek _secilenListe = ListeSecenekleri[0];
    [ObservableProperty] private string _yeniOgeDegeri = "";
    [ObservableProperty] private ListeOgesiDto _secilenOge;

    // ── Alanlar ──
    public static IReadOnlyList<VarlikSecenek> VarlikSecenekleri { get; } =
    [
        new("Öğrenci kartı", "Ogrenci"),
        new("Başvuru kartı", "Basvuru")
    ];

    public static IReadOnlyList<TipSecenek> TipSecenekleri { get; } =
    [
        new("Metin", OzelAlanTipi.Metin),
        new("Sayı", OzelAlanTipi.Sayi),
        new("Tarih", OzelAlanTipi.Tarih),
        new("Seçim listesi", OzelAlanTipi.Secim),
        new("Evet / Hayır", OzelAlanTipi.Mantik)
    ];

    public ObservableCollection<OzelAlanTanimDto> OzelAlanlar { get; } = [];
    [ObservableProperty] private VarlikSecenek _secilenVarlik = VarlikSecenekleri[0];
    [ObservableProperty] private TipSecenek _secilenTip = TipSecenekleri[0];
    [ObservableProperty] private string _yeniAlanAdi = "";
    [ObservableProperty] private string _yeniAlanSecenekler = "";

    /// <summary>
    /// Preset color strings for the RenkSec command, which copies the chosen one into VurguRenk
    /// unchanged.
    /// </summary>
    public static IReadOnlyList<string> HazirRenkler { get; } =
        ["#3B82F6", "#0E9488", "#1FA855", "#D97706", "#C2485B", "#7048E8"];

    /// <param name="izinler">Verilirse duyuru kartı yalnız Duyurular.Yonet* yetkisinde gösterilir.</param>
    public AyarlarViewModel(ApiClient api, List<string> izinler = null)
    {
        _api = api;
        // A null list means no filtering and the card is shown. Otherwise any permission that
        // starts with the prefix is enough. For example, a list holding "Duyurular.YonetEkle"
        // gives true.
        DuyuruYonetGorunur = izinler == null || izinler.Any(i => i.StartsWith("Duyurular.Yonet"));
        // The loads are fire and forget, and errors reach the user only through Durum. This flag
        // must already be set before the line that starts the announcement load.
        _ = YukleAsync();
        _ = OzelAlanlariYukleAsync();
        _ = ListeYukleAsync();
        _ = DuyurulariYukleAsync();
    }

    private async Task DuyurulariYukleAsync()
    {
        if (!DuyuruYonetGorunur) return;
        var sonuc = await _api.GetAsync<List<DuyuruDto>>("/api/duyurular/yonetim/");
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        Duyurular.Clear();
        foreach (var d in sonuc.Veri) Duyurular.Add(d);

        // Hedef rol seçimi için rol listesi (tek seferlik).
        if (DuyuruRolleri.Count == 0)
        {
            var roller = await _api.GetAsync<List<RolDto>>("/api/yetki/roller");
            if (roller.Ok) foreach (var r in roller.Veri) DuyuruRolleri.Add(r);
        }
    }

    [RelayCommand]
    private async Task DuyuruYayinlaAsync()
    {
        if (string.IsNullOrWhiteSpace(DuyuruBaslik)) { Durum = "Duyuru başlığı gereklidir."; return; }
        if (string.IsNullOrWhiteSpace(DuyuruIcerik)) { Durum = "Duyuru metni gereklidir."; return; }

        Mesgul = true;
        var sonuc = await _api.PostAsync<object>("/api/duyurular/yonetim/",
            new DuyuruKaydetIstek(DuyuruBaslik.Trim(), DuyuruIcerik.Trim(), DuyuruTur.Tur, DateTime.Now,
                DuyuruBitis?.DateTime, true, DuyuruHedefRol?.Id));
        Mesgul = false;
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }

        // The form is cleared only after a successful post, so a failed publish keeps the typed
        // text for another try.
        DuyuruBaslik = ""; DuyuruIcerik = "";
        DuyuruBitis = null; DuyuruHedefRol = null;
        await DuyurulariYukleAsync();
        Durum = "Duyuru yayınlandı; kullanıcıların zil panelinde görünecek.";
    }

    [RelayCommand]
    private async Task DuyuruKaldirAsync()
    {
        if (SecilenDuyuru == null) { Durum = "Kaldırmak için duyuru seçin."; return; }
        // Deletes by the selected announcement's Id. The list is then reloaded, which drops the
        // selection along with the old items.
        var sonuc = await _api.DeleteAsync($"/api/duyurular/yonetim/{SecilenDuyuru.Id}");
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        await DuyurulariYukleAsync();
        Durum = "Duyuru kaldırıldı.";
    }

    private async Task ListeYukleAsync()
    {
        var liste = SecilenListe;
        // tumu=true is sent along with the list key, and the order computed in ListeOgesiEkleAsync
        // counts everything this call loads.
        var sonuc = await _api.GetAsync<List<ListeOgesiDto>>($"/api/listeler?liste={liste.Anahtar}&tumu=true");
        // A late answer for a list that is no longer selected is dropped.
        if (liste != SecilenListe) return;
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        ListeOgeleri.Clear();
        foreach (var o in sonuc.Veri) ListeOgeleri.Add(o);
    }

    [RelayCommand]
    private async Task ListeOgesiEkleAsync()
    {
        if (string.IsNullOrWhiteSpace(YeniOgeDegeri)) { Durum = "Değer gereklidir."; return; }
        var sonuc = await _api.PostAsync<ListeOgesiDto>("/api/listeler/",
            new ListeOgeKaydetIstek(SecilenListe.Anahtar, YeniOgeDegeri.Trim(), ListeOgeleri.Count + 1, true));
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        YeniOgeDegeri = "";
        await ListeYukleAsync();
        Durum = "Liste öğesi eklendi.";
    }

    [RelayCommand]
    private async Task ListeOgesiSilAsync()
    {
        if (SecilenOge == null) { Durum = "Kaldırmak için bir öğe seçin."; return; }
        var sonuc = await _api.DeleteAsync($"/api/listeler/{SecilenOge.Id}");
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        await ListeYukleAsync();
        Durum = "Öğe kaldırıldı. Kullanımdaysa pasife alınmış olabilir; geçmiş kayıtlarda görünmeye devam eder.";
    }

    /// <summary>Öğeyi pasife alır / tekrar aktif eder (kayıt silinmeden).</summary>
    [RelayCommand]
    private async Task ListeOgesiAktifDegistirAsync()
    {
        if (SecilenOge == null) { Durum = "Önce bir öğe seçin."; return; }
        var sonuc = await _api.PutAsync<ListeOgesiDto>($"/api/listeler/{SecilenOge.Id}",
            new ListeOgeKaydetIstek(SecilenOge.Liste, SecilenOge.Deger, SecilenOge.Sira, !SecilenOge.Aktif));
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        await ListeYukleAsync();
        Durum = "Öğenin durumu değiştirildi.";
    }

    /// <summary>
    /// Picking another list reloads its items; only the answer for the list still selected is shown.
    /// </summary>
    partial void OnSecilenListeChanged(ListeSecenek value) => _ = ListeYukleAsync();

    private async Task OzelAlanlariYukleAsync()
    {
        var varlik = SecilenVarlik;
        // The chosen card's Varlik key selects which definitions come back. varlik is captured
        // first so the stale check below can compare it.
        var sonuc = await _api.GetAsync<List<OzelAlanTanimDto>>($"/api/ozel-alanlar/tanimlar?varlik={varlik.Varlik}");
        // A late answer for the other card is dropped.
        if (varlik != SecilenVarlik) return;
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        OzelAlanlar.Clear();
        foreach (var t in sonuc.Veri) OzelAlanlar.Add(t);
    }

    /// <summary>
    /// Switching cards reloads definitions. An older request still in flight is ignored by the
    /// check in OzelAlanlariYukleAsync.
    /// </summary>
    partial void OnSecilenVarlikChanged(VarlikSecenek value) => _ = OzelAlanlariYukleAsync();
    /// <summary>
    /// Lets the view show the options input only for the choice type. The handler below raises its
    /// change when the type changes.
    /// </summary>
    public bool SecimTipiMi => SecilenTip.Tip == OzelAlanTipi.Secim;
    partial void OnSecilenTipChanged(TipSecenek value) => OnPropertyChanged(nameof(SecimTipiMi));

    [RelayCommand]
    private async Task OzelAlanEkleAsync()
    {
        if (string.IsNullOrWhiteSpace(YeniAlanAdi)) { Durum = "Alan adı gereklidir."; return; }

        List<string> secenekler = null;
        if (SecilenTip.Tip == OzelAlanTipi.Secim)
        {
            // Commas and newlines both separate options, and blanks are trimmed and dropped. For
            // example, "A, B\n\nC" gives A, B and C. Other types send null options.
            secenekler = YeniAlanSecenekler
                .Split([',', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .ToList();
            if (secenekler.Count == 0) { Durum = "Seçim listesi için en az bir seçenek girin."; return; }
        }

        Mesgul = true;
        var sonuc = await _api.PostAsync<OzelAlanTanimDto>("/api/ozel-alanlar/tanimlar/",
            new OzelAlanKaydetIstek(SecilenVarlik.Varlik, YeniAlanAdi.Trim(), SecilenTip.Tip, YeniAlanZorunlu, OzelAlanlar.Count + 1, secenekler));
        Mesgul = false;
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }

        // The name, options and required flag are reset only after a successful add.
        YeniAlanAdi = ""; YeniAlanSecenekler = ""; YeniAlanZorunlu = false;
        await OzelAlanlariYukleAsync();
        Durum = "Alan eklendi; ilgili kartlarda görünecek.";
    }

    [RelayCommand]
    private async Task OzelAlanSilAsync()
    {
        if (SecilenOzelAlan == null) { Durum = "Silmek için bir alan seçin."; return; }
        var sonuc = await _api.DeleteAsync($"/api/ozel-alanlar/tanimlar/{SecilenOzelAlan.Id}");
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        await OzelAlanlariYukleAsync();
        Durum = "Alan kaldırıldı; daha önce girilmiş değerler saklanmaya devam eder.";
    }

    private async Task YukleAsync()
    {
        var sonuc = await _api.GetAsync<KurumOzellestirmeDto>("/api/ayarlar/kurum/");
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        var d = sonuc.Veri;
        GorunenAd = d.GorunenAd ?? "";
        VurguRenk = d.VurguRenk ?? "";
        MakbuzOnEk = d.MakbuzOnEk ?? "";
        // The percentage is shown with at most two decimals in the current culture, so 12.5
        // becomes "12.5" and 10 becomes "10". KaydetAsync parses it back with the same culture. A
        // null value gives an empty box.
        IadeKesinti = d.IadeKesintiYuzde?.ToString("0.##") ?? "";
        KvkkMetni = d.KvkkMetni ?? "";
        // The image is fetched only when the settings say one exists. Otherwise Logo keeps its
        // value, which is null after construction.
        if (d.LogoVar) await LogoYukleAsync();
    }

    private async Task LogoYukleAsync()
    {
        var sonuc = await _api.DownloadAsync("/api/ayarlar/kurum/logo");
        if (!sonuc.Ok) { Logo = null; return; }
        // A failed download or bytes that cannot be decoded both leave Logo null, which also
        // disposes any earlier bitmap.
        try { Logo = new Bitmap(new System.IO.MemoryStream(sonuc.Veri)); }
        catch { Logo = null; }
    }

    [RelayCommand]
    private async Task LogoSecAsync()
    {
        var yol = await CsvServisi.ResimAcAsync();
        // A null path from the picker ends the command with no upload and no status change.
        if (yol == null) return;

        Mesgul = true;
        var sonuc = await _api.UploadAsync<object>("/api/ayarlar/kurum/logo", yol, new Dictionary<string, string>());
        Mesgul = false;
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }

        await LogoYukleAsync();
        // After the upload succeeds, the image is downloaded again so Logo shows what the server
        // stored.
        Durum = "Logo yüklendi. Yan menüde bir sonraki girişte görünür.";
    }

    [RelayCommand]
    private async Task LogoKaldirAsync()
    {
        var sonuc = await _api.DeleteAsync("/api/ayarlar/kurum/logo");
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        // Only a successful server delete clears the local image.
        Logo = null;
        Durum = "Logo kaldırıldı.";
    }

    [RelayCommand]
    private void RenkSec(string renk) => VurguRenk = renk;

    [RelayCommand]
    private async Task KaydetAsync()
    {
        decimal? iade = null;
        if (!string.IsNullOrWhiteSpace(IadeKesinti))
        {
            // The value is parsed in the current culture and must lie between 0 and 100 inclusive.
            // An empty box sends null, and an invalid value stops the save before any call.
            if (!decimal.TryParse(IadeKesinti, out var deger) || deger < 0 || deger > 100)
            {
                Durum = "İade kesintisi 0-100 arası bir sayı olmalıdır.";
                return;
            }
            iade = deger;
        }

        Mesgul = true;
        var sonuc = await _api.PutAsync<bool>("/api/ayarlar/kurum/",
            new KurumOzellestirmeDto(Bos(GorunenAd), Bos(VurguRenk), Bos(MakbuzOnEk), iade, Bos(KvkkMetni), LogoVar));
        Mesgul = false;
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }

        // The color is applied only after the server accepts the save, using the same trimmed
        // value or null.
        TemaServisi.MarkaRenkUygula(Bos(VurguRenk));
        Durum = "Ayarlar kaydedildi; marka rengi uygulandı.";
    }

    /// <summary>
    /// Maps blank input to null and trims the rest. For example, "  " gives null and " Ad " gives
    /// "Ad".
    /// </summary>
    private static string Bos(string deger) => string.IsNullOrWhiteSpace(deger) ? null : deger.Trim();
}
