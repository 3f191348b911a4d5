/*
 * Loads report data for a desktop reports screen and exports it as CSV. The constructor reads
 * permission strings to decide which report sections (performance, funnel, revenue, certificate)
 * are shown, then starts a refresh. The refresh fetches only the visible sections through
 * ApiClient, builds query strings from the shared date range and branch, and refills the bound
 * collections. The CSV commands turn those collections, or a separate institution-list request,
 * into rows for CsvServisi. The renewal list reloads on its own whenever its time window changes.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaRel.Desktop.Services;
using ObsaRel.Shared.Dtos;
using ObsaRel.Shared.Kayit;
using ObsaRel.Shared.Rapor;

namespace ObsaRel.Desktop.ViewModels.Rapor;

public partial class RaporlarViewModel : ObservableObject
{
    private readonly ApiClient _api;

    /// <summary>
    /// Each flag is fixed at construction: it is true when any permission starts with its prefix,
    /// so both "Raporlar.Gelir" and any longer name under that prefix turn on the revenue section.
    /// </summary>
    public bool PerformansGorunur { get; }
    public bool HuniGorunur { get; }
    public bool GelirGorunur { get; }
    public bool SertifikaGorunur { get; }

    public ObservableCollection<PerformansSatiri> Performans { get; } = new();
    public ObservableCollection<HuniSatiri> Huni { get; } = new();
    public ObservableCollection<KaynakSatiri> Kaynaklar { get; } = new();
    public ObservableCollection<KayipSatiri> Kayiplar { get; } = new();
    public ObservableCollection<AylikGelir> AylikGelirler { get; } = new();
    public ObservableCollection<SertifikaSatiri> Sertifikalar { get; } = new();

    [ObservableProperty] private GelirDto? _gelir;

    // Tarih aralığı
    [ObservableProperty] private DateTimeOffset? _baslangic = DateTimeOffset.Now.AddDays(-30);
    [ObservableProperty] private DateTimeOffset? _bitis = DateTimeOffset.Now;
    [ObservableProperty] private double _ayMax = 1;
    [ObservableProperty] private string? _durum;
    [ObservableProperty] private bool _mesgul;
    [ObservableProperty] private string? _performansOzet;
    public ObservableCollection<SubeDto> Subeler { get; } = new();
    public ObservableCollection<KurumDto> KurumSecenekleri { get; } = new();
    [ObservableProperty] private KurumDto? _secilenListeKurum;
    [ObservableProperty] private int _huniToplam;
    [ObservableProperty] private SubeDto? _secilenSube;

    /// <summary>
    /// The order is significant: KurumListesiCsvAsync maps each entry's position to the durum query
    /// value, and the first entry means no filter.
    /// </summary>
    public static IReadOnlyList<string> ListeDurumlari { get; } =
        new[] { "Tümü", "Bekliyor", "Tamamlandı", "Basıldı", "Teslim Edildi" };

    [ObservableProperty] private string _secilenListeDurum = "Tümü";

    // Yenileme bekleyen sertifikalar.
    public ObservableCollection<YenilemeFirsatiDto> Yenilemeler { get; } = new();
    /// <summary>
    /// These strings are matched literally in YenilemeYukleAsync; a text that matches no case there
    /// falls back to a 90-day window.
    /// </summary>
    public static IReadOnlyList<string> YenilemePencereleri { get; } =
        new[] { "Süresi dolanlar", "30 gün içinde", "90 gün içinde", "180 gün içinde", "1 yıl içinde" };
    [ObservableProperty] private string _secilenYenilemePencere = "90 gün içinde";

    public RaporlarViewModel(ApiClient api, List<string> izinler)
    {
        _api = api;
        PerformansGorunur = izinler.Any(i => i.StartsWith("Raporlar.Performans"));
        HuniGorunur = izinler.Any(i => i.StartsWith("Raporlar.Huni"));
        GelirGorunur = izinler.Any(i => i.StartsWith("Raporlar.Gelir"));
        SertifikaGorunur = izinler.Any(i => i.StartsWith("Raporlar.Sertifika"));
        // The first load starts without being awaited, so the collections fill in after the view
        // model is returned.
        _ = YenileAsync();
    }

    /// <summary>
    /// Picking a new window reloads only the renewal list, not the whole report.
    /// </summary>
    partial void OnSecilenYenilemePencereChanged(string value) => _ = YenilemeYukleAsync();

    /// <summary>
    /// Ortak tarih filtresi sorgusunu oluşturur. subeliMi verildiğinde seçili şube de sorguya eklenir.
    /// </summary>
    private string TarihSorgusu(bool subeliMi = false)
    {
        // Returns an empty string when neither date is set, so callers can append the result
        // straight after the endpoint path.
        var parcalar = new List<string>();
        // The date part is the picked calendar day in the picker's own offset; its UTC date would
        // be the day before east of Greenwich.
        if (Baslangic is { } b) parcalar.Add($"baslangic={b.Date:yyyy-MM-dd}");
        if (Bitis is { } e) parcalar.Add($"bitis={e.Date:yyyy-MM-dd}");
        // The branch is added only when subeliMi is true and a branch is selected.
        if (subeliMi && SecilenSube is { } s) parcalar.Add($"subeId={s.Id}");
        return parcalar.Count == 0 ? "" : "?" + string.Join('&', parcalar);
    }

    [RelayCommand]
    private async Task YenileAsync()
    {
        Mesgul = true;
        Durum = null;

        // Branches are fetched once; later refreshes reuse the filled list.
        if (Subeler.Count == 0)
        {
            var sube = await _api.GetAsync<List<SubeDto>>("/api/katalog/subeler");
            if (sube.Ok) foreach (var s in sube.Veri) Subeler.Add(s);
        }

        // This query has no branch, so the funnel, source and loss reports always cover all
        // branches; performance and revenue build their own query with the branch.
        var tarih = TarihSorgusu();
        if (PerformansGorunur)
        {
            var p = await _api.GetAsync<List<PerformansSatiri>>($"/api/rapor/performans{TarihSorgusu(subeliMi: true)}");
            Performans.Clear();
            if (p.Ok) foreach (var s in p.Veri) Performans.Add(s);
            else Durum = p.Hata;
            // The summary is rebuilt even after a failed request, in which case the cleared list
            // gives zero counts.
            PerformansOzet = $"{Performans.Count} personel · {Performans.Sum(s => s.AramaSayisi)} arama · {Performans.Sum(s => s.KayitSayisi)} kayıt";
        }
        if (HuniGorunur)
        {
            var h = await _api.GetAsync<HuniDto>($"/api/rapor/huni{tarih}");
            Huni.Clear();
            if (h.Ok)
            {
                var d = h.Veri;
                // The scale is at least 1 so each row gets a non-zero divisor when the total is
                // zero, while the percentages still read "%0" through Oran.
                var olcek = Math.Max(1, d.Toplam);
                Huni.Add(new HuniSatiri("Yeni", d.Yeni, olcek, Oran(d.Yeni, d.Toplam), "#1FA855"));
                Huni.Add(new HuniSatiri("Arandı", d.Arandi, olcek, Oran(d.Arandi, d.Toplam), "#1D74D1"));
                Huni.Add(new HuniSatiri("Ulaşılamadı", d.Ulasilamadi, olcek, Oran(d.Ulasilamadi, d.Toplam), "#8A6D3B"));
                Huni.Add(new HuniSatiri("İlgileniyor", d.Ilgileniyor, olcek, Oran(d.Ilgileniyor, d.Toplam), "#D97706"));
                Huni.Add(new HuniSatiri("Kayıt oldu", d.KayitOldu, olcek, Oran(d.KayitOldu, d.Toplam), "#3B82F6"));
                Huni.Add(new HuniSatiri("Vazgeçti", d.Vazgecti, olcek, Oran(d.Vazgecti, d.Toplam), "#E5484D"));
                HuniToplam = d.Toplam;
            }
            var kn = await _api.GetAsync<List<KaynakSatiri>>($"/api/rapor/kaynak{tarih}");
            Kaynaklar.Clear();
            if (kn.Ok) foreach (var s in kn.Veri) Kaynaklar.Add(s);
            var ky = await _api.GetAsync<List<KayipSatiri>>($"/api/rapor/kayip{tarih}");
            Kayiplar.Clear();
            if (ky.Ok) foreach (var s in ky.Veri) Kayiplar.Add(s);
        }
        if (GelirGorunur)
        {
            var g = await _api.GetAsync<GelirDto>($"/api/rapor/gelir{TarihSorgusu(subeliMi: true)}");
            AylikGelirler.Clear();
            if (g.Ok)
            {
                Gelir = g.Veri;
                foreach (var a in g.Veri.Aylik) AylikGelirler.Add(a);
                // AyMax holds the largest monthly amount, floored at 1. For amounts 500 and 1200
                // it is 1200, and with no months it is 1.
                AyMax = (double)Math.Max(1M, g.Veri.Aylik.Count == 0 ? 1M : g.Veri.Aylik.Max(a => a.Tutar));
            }
        }
        if (SertifikaGorunur)
        {
            var s = await _api.GetAsync<List<SertifikaSatiri>>("/api/rapor/sertifika");
            Sertifikalar.Clear();
            if (s.Ok) foreach (var satir in s.Veri) Sertifikalar.Add(satir);

            // Renewals are loaded inside the certificate branch, so they refresh only when that
            // section is visible.
            await YenilemeYukleAsync();

            // Institution options are fetched once, the first time the certificate section loads.
            if (KurumSecenekleri.Count == 0)
            {
                var k = await _api.GetAsync<List<KurumDto>>("/api/katalog/kurumlar");
                if (k.Ok) foreach (var kur in k.Veri) KurumSecenekleri.Add(kur);
            }
        }
        Mesgul = false;
    }

    /// <summary>
    /// The share is rounded to one decimal. For 3 of 8 it gives 37.5, and the decimal separator
    /// follows the current culture.
    /// </summary>
    private static string Oran(int sayi, int toplam)
        => toplam == 0 ? "%0" : $"%{Math.Round(100.0 * sayi / toplam, 1)}";

    [RelayCommand]
    private async Task PerformansCsvAsync()
    {
        var satirlar = new List<string[]>
        {
            new[] { "Ad Soyad", "Arama", "Ulaşılan", "Kayıt", "Kayıt Hedefi", "Ciro", "Ciro Hedefi" }
        };
        // Missing targets become empty cells, and amounts are written with two decimals.
        satirlar.AddRange(Performans.Select(p => new[]
        {
            p.AdSoyad, p.AramaSayisi.ToString(), p.UlasilanSayisi.ToString(), p.KayitSayisi.ToString(),
            p.KayitHedefi?.ToString() ?? "", p.Ciro.ToString("0.00"), p.CiroHedefi?.ToString("0.00") ?? ""
        }));
        var dosya = await CsvServisi.KaydetAsync("performans.csv", satirlar);
        if (dosya != null) Durum = $"CSV kaydedildi: {dosya}";
    }

    [RelayCommand]
    private async Task KaynakCsvAsync()
    {
        var satirlar = new List<string[]> { new[] { "Kaynak", "Başvuru", "Kayıt" } };
        satirlar.AddRange(Kaynaklar.Select(k => new[] { k.Kaynak, k.Basvuru.ToString(), k.Kayit.ToString() }));
        var dosya = await CsvServisi.KaydetAsync("kaynak-analizi.csv", satirlar);
        if (dosya != null) Durum = $"CSV kaydedildi: {dosya}";
    }

    [RelayCommand]
    private async Task GelirCsvAsync()
    {
        var satirlar = new List<string[]> { new[] { "Ay", "Tahsilat" } };
        satirlar.AddRange(AylikGelirler.Select(a => new[] { a.Ay, a.Tutar.ToString("0.00") }));
        var dosya = await CsvServisi.KaydetAsync("gelir.csv", satirlar);
        if (dosya != null) Durum = $"CSV kaydedildi: {dosya}";
    }

    [RelayCommand]
    private async Task KurumListesiCsvAsync()
    {
        // An institution is required because its id is a mandatory query parameter.
        if (SecilenListeKurum == null) { Durum = "Önce kurum seçin."; return; }

        var url = $"/api/kayit/kurum-listesi?kurumId={SecilenListeKurum.Id}";
        // The position in ListeDurumlari, minus one, becomes the durum value. "Tümü" at index 0
        // sends no filter, and "Basıldı" at index 3 sends durum=2. A value not in the list gives
        // -1 and also sends no filter.
        var indeks = ListeDurumlari.ToList().IndexOf(SecilenListeDurum);
        if (indeks > 0) url += $"&durum={indeks - 1}";
        // These use the same yyyy-MM-dd calendar-day format as TarihSorgusu. The parameters are
        // joined with & because the URL already holds kurumId.
        if (Baslangic is { } b) url += $"&baslangic={b.Date:yyyy-MM-dd}";
        if (Bitis is { } e) url += $"&bitis={e.Date:yyyy-MM-dd}";

        var sonuc = await _api.GetAsync<List<KurumListesiSatiri>>(url);
        // A failed request or an empty result sets a message and writes no file.
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        if (sonuc.Veri.Count == 0) { Durum = "Bu filtrelerle kayıt bulunamadı."; return; }

        var satirlar = new List<string[]>
        {
            new[] { "Ad Soyad", "TC Kimlik No", "Telefon", "Eğitim", "Kayıt Tarihi", "Sertifika Durumu" }
        };
        // Registration dates are converted to local time before formatting, and any status outside
        // the three named cases is written as "Bekliyor".
        satirlar.AddRange(sonuc.Veri.Select(s => new[]
        {
            s.OgrenciAdi,
            s.TcNo ?? "",
            s.Telefon,
            s.EgitimAdi,
            s.KayitTarihi.ToLocalTime().ToString("dd.MM.yyyy"),
            s.SertifikaDurumu switch
            {
                SertifikaDurumu.Tamamlandi => "Tamamlandı",
                SertifikaDurumu.Basildi => "Basıldı",
                SertifikaDurumu.TeslimEdildi => "Teslim Edildi",
                _ => "Bekliyor"
            }
        }));

        // The institution name is part of the suggested file name.
        var dosya = await CsvServisi.KaydetAsync($"donem-listesi-{SecilenListeKurum.Ad}.csv", satirlar);
        if (dosya != null) Durum = $"Dönem listesi kaydedildi: {dosya}";
    }

    [RelayCommand]
    private async Task YenilemeYukleAsync()
    {
        // "Süresi dolanlar" maps to 0 days, but the request sends at least gun=1. The filter below
        // then keeps only rows already expired, while other windows keep every returned row.
        var gun = SecilenYenilemePencere switch
        {
            "Süresi dolanlar" => 0,
            "30 gün içinde" => 30,
            "180 gün içinde" => 180,
            "1 yıl içinde" => 365,
            _ => 90
        };
        var sonuc = await _api.GetAsync<List<YenilemeFirsatiDto>>($"/api/kayit/sertifikalar/yenileme?gun={Math.Max(1, gun)}");
        // On failure the previous renewal rows stay in place and only the message changes.
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        Yenilemeler.Clear();
        foreach (var satir in sonuc.Veri.Where(s => gun > 0 || s.SuresiDoldu)) Yenilemeler.Add(satir);
        // This message replaces whatever Durum a refresh set earlier, because the renewal load
        // runs after the certificate rows.
        Durum = Yenilemeler.Count == 0 ? "Bu aralıkta yenilenecek belge yok." : $"{Yenilemeler.Count} belge yenileme araması bekliyor.";
    }

    [RelayCommand]
    private async Task YenilemeCsvAsync()
    {
        // Without rows no file dialog is opened.
        if (Yenilemeler.Count == 0) { Durum = "Dışa aktarılacak satır yok."; return; }
        var satirlar = new List<string[]> { new[] { "Ad Soyad", "Telefon", "Eğitim", "Belge No", "Geçerlilik Sonu", "Durum" } };
        // KalanGun is negative for expired certificates and is negated for display, so -12 is
        // written as "12 gün önce doldu".
        satirlar.AddRange(Yenilemeler.Select(y => new[]
        {
            y.OgrenciAdi, y.Telefon, y.EgitimAdi, y.BelgeNo, y.GecerlilikSonu.ToLocalTime().ToString("dd.MM.yyyy"),
            y.SuresiDoldu ? $"{-y.KalanGun} gün önce doldu" : $"{y.KalanGun} gün kaldı"
        }));
        var dosya = await CsvServisi.KaydetAsync("yenileme-firsatlari.csv", satirlar);
        if (dosya != null) Durum = $"Yenileme listesi kaydedildi: {dosya}";
    }

    [RelayCommand]
    private async Task SertifikaCsvAsync()
    {
        // The columns follow the status order of the SertifikaSatiri counters, one row per
        // institution.
        var satirlar = new List<string[]> { new[] { "Kurum", "Bekliyor", "Tamamlandı", "Basıldı", "Teslim Edildi" } };
        satirlar.AddRange(Sertifikalar.Select(s => new[] { s.Kurum, s.Bekliyor.ToString(), s.Tamamlandi.ToString(), s.Basildi.ToString(), s.TeslimEdildi.ToString() }));
        var dosya = await CsvServisi.KaydetAsync("sertifika.csv", satirlar);
        if (dosya != null) Durum = $"CSV kaydedildi: {dosya}";
    }
}
