/*
 * Drives the student screen: a search fills the student list, and picking a student fills the edit
 * form, then loads that student's registrations and extra fields from the API. Picking a
 * registration fills the certificate and document fields and loads its payment plan (installments
 * and payments). Collection, certificate, document, cancellation and merge actions post to the API
 * and then run a full refresh. The refresh searches again and restores the student and
 * registration selection by id. Each loader checks the current selection id after its await, so a
 * late response for an earlier selection is dropped. The stored detail-load task lets the refresh
 * wait before it reselects a registration.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaRel.Desktop.Services;
using ObsaRel.Shared;
using ObsaRel.Shared.Kayit;
using ObsaRel.Shared.OzelAlan;

namespace ObsaRel.Desktop.ViewModels.Kayit;

/// <summary>
/// Öğrenci alanı ekranı: liste ile kayıtlar, taksitler ve ödemeler;
/// tahsilat, sertifika durumu, belge, söz tarihi, iptal—iade, düzenleme.
/// Yöntem ve sertifika durumu seçenekleri seçenek nesnesi olarak yüklenir.
/// </summary>
public partial class OgrencilerViewModel : ObservableObject
{
    private readonly ApiClient _api;

    [ObservableProperty] private OgrenciDto? _secilen;
    [ObservableProperty] private KayitOzetDto? _secilenKayit;
    [ObservableProperty] private TaksitDto? _secilenTaksit;
    [ObservableProperty] private string? _durum;
    [ObservableProperty] private bool _mesgul;

    /// <summary>Birleştirilecek öğrenci (aynı kişinin ikinci kartı) seçimi.</summary>
    [ObservableProperty] private OgrenciDto? _birlestirilecek;

    public OgrencilerViewModel(ApiClient api, List<string> izinler)
    {
        _api = api;
        // Permission flags are worked out once, by prefix match. Any permission that starts with
        // the given text counts, so a longer name such as "Ogrenciler.Duzenle.X" also enables
        // editing.
        DuzenleGorunur = izinler.Any(i => i.StartsWith("Ogrenciler.Duzenle"));
        TahsilatGorunur = izinler.Any(i => i.StartsWith("Odemeler.TahsilatGir"));
        SertifikaGorunur = izinler.Any(i => i.StartsWith("Kayitlar.Duzenle"));
        IptalGorunur = izinler.Any(i => i.StartsWith("Kayitlar.IptalIade"));
        // The first search is started without awaiting, so the constructor returns at once and the
        // list fills when the response arrives.
        _ = AraAsync();
    }

    public bool DuzenleGorunur { get; }
    public bool TahsilatGorunur { get; }
    public bool SertifikaGorunur { get; }
    public bool IptalGorunur { get; }

    public ObservableCollection<OgrenciDto> Liste { get; } = [];
    public ObservableCollection<KayitOzetDto> Kayitlar { get; } = [];
    public ObservableCollection<TaksitDto> Taksitler { get; } = [];
    public ObservableCollection<OdemeKaydiDto> Odemeler { get; } = [];

    // ---- Arama ----
    [ObservableProperty] private string _arama = "";

    [RelayCommand]
    private async Task AraAsync()
    {
        Mesgul = true;
        // A blank or whitespace-only search sends no query, so every student is requested;
        // otherwise the trimmed term is URL-escaped.
        var yol = "/api/kayit/ogrenciler";
        if (!string.IsNullOrWhiteSpace(Arama))
            yol += "?arama=" + Uri.EscapeDataString(Arama.Trim());
        var sonuc = await _api.GetAsync<List<OgrenciDto>>(yol);
        // The busy flag is cleared before the result is checked, so it is also reset on failure.
        Mesgul = false;
        // On failure the previous list is left as it was and only the error is shown.
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        Liste.Clear();
        foreach (var o in sonuc.Veri!) Liste.Add(o);
        Durum = Liste.Count == 0 ? "Öğrenci bulunamadı." : null;
    }

    // ---- Ek bilgiler (tanım-bazlı ek alanlar) ----

    /// <summary>Ek alan girildi mi (XAML'da başlık görünürlüğü).</summary>
    public bool EkBilgiVar => EkBilgiler.Count > 0;

    /// <summary>Seçili öğrencinin tanım-bazlı ek alanları (form + Kaydet).</summary>
    public ObservableCollection<OzelAlanSatiri> EkBilgiler { get; } = [];

    /// <summary>
    /// EkBilgiVar is computed from the collection, so it is raised by hand after every change to
    /// EkBilgiler.
    /// </summary>
    private async Task EkBilgiYukleAsync(Guid? ogrenciId)
    {
        EkBilgiler.Clear();
        OnPropertyChanged(nameof(EkBilgiVar));
        if (ogrenciId is null) return;
        var sonuc = await _api.GetAsync<List<OzelAlanDegerDto>>(
            $"/api/ozel-alanlar/degerler/Ogrenci/{ogrenciId}");
        // If the selection changed during the request, the response is dropped so one student's
        // fields never appear under another.
        if (!sonuc.Ok || Secilen?.Id != ogrenciId) return;
        foreach (var d in sonuc.Veri!) EkBilgiler.Add(new OzelAlanSatiri(d));
        OnPropertyChanged(nameof(EkBilgiVar));
    }

    [RelayCommand]
    private async Task EkBilgiKaydetAsync()
    {
        if (Secilen is null) return;
        // Zorunlu ek alan boşken kaydetmeyi engelle.
        var eksik = EkBilgiler.Where(a => a.ZorunluAmaBos).Select(a => a.Ad).ToList();
        // For example, two required fields with empty values give "Zorunlu alanlar boş: A, B", and
        // nothing is sent.
        if (eksik.Count > 0)
        {
            Durum = "Zorunlu alanlar boş: " + string.Join(", ", eksik);
            return;
        }
        Mesgul = true;
        // Every row is sent with its definition id and current value, including rows left empty.
        var sonuc = await _api.PutAsync<bool>(
            $"/api/ozel-alanlar/degerler/Ogrenci/{Secilen.Id}",
            new OzelAlanDegerKaydetIstek(EkBilgiler
                .Select(a => new OzelAlanDegeriIstek(a.TanimId, a.Deger)).ToList()));
        Mesgul = false;
        Durum = sonuc.Ok ? "Ek bilgiler kaydedildi." : sonuc.Hata;
    }

    // ---- Detay ----
    partial void OnSecilenChanged(OgrenciDto? value)
    {
        Durum = null;
        AdSoyad = value?.AdSoyad ?? "";
        Telefon = value?.Telefon ?? "";
        TcNo = value?.TcNo ?? "";
        Eposta = value?.Eposta ?? "";
        // The task is kept in _detayYukleme so TumunuYenileAsync can wait for it before it
        // restores the registration selection.
        _detayYukleme = DetayYukleAsync(value?.Id);
        _ = EkBilgiYukleAsync(value?.Id); // ek alanlar da otomatik gelsin.
    }

    /// <summary>Son başlatılan detay yüklemesi; tam yenileme kaydı geri seçmek için onu bekler.</summary>
    private Task _detayYukleme = Task.CompletedTask;

    private async Task DetayYukleAsync(Guid? id)
    {
        Kayitlar.Clear();
        // Setting SecilenKayit to null runs OnSecilenKayitChanged, which clears the payment plan
        // and resets the certificate fields.
        SecilenKayit = null;
        if (id is null) return;
        var sonuc = await _api.GetAsync<OgrenciDetayDto>($"/api/kayit/ogrenciler/{id}");
        if (!sonuc.Ok || Secilen?.Id != id) return; // yarış engeli — eski yanıt gecikip basmasın
        foreach (var k in sonuc.Veri!.Kayitlar) Kayitlar.Add(k);
        // Aktif kayıt öncelikli seçilir; aktif yoksa (ör. yalnız iptal edilmiş
        // kayıt) listedeki ilk kayda düşülür.
        SecilenKayit = Kayitlar.FirstOrDefault(k => !k.IptalEdildi) ?? Kayitlar.FirstOrDefault();
    }

    /// <summary>
    /// Runs on every registration change and refills the certificate, document and cancellation
    /// fields from the new registration.
    /// </summary>
    partial void OnSecilenKayitChanged(KayitOzetDto? value)
    {
        // A null registration falls back to Bekliyor. The registration's status must match one of
        // the listed options, or First throws.
        SecilenSertifika = SertifikaSecenekleri.First(
            s => s.Durum == (value?.SertifikaDurumu ?? SertifikaDurumu.Bekliyor));
        BelgeNo = value?.BelgeNo ?? "";
        // With no issue date on record the form shows the current time; with no validity end the
        // field stays null, which means open-ended.
        BelgeVerilis = value?.BelgeVerilis is { } verilis ? new DateTimeOffset(verilis) : DateTimeOffset.Now;
        BelgeGecerlilik = value?.BelgeGecerlilikSonu is { } sonu ? new DateTimeOffset(sonu) : null;
        // The cancellation reason is cleared so text typed for one registration is not sent for
        // another.
        IptalGerekce = "";
        _ = PlanYukleAsync(value?.Id);
    }

    // ---- Düzenleme formu ----
    [ObservableProperty] private string _adSoyad = "";
    [ObservableProperty] private string _telefon = "";
    [ObservableProperty] private string _tcNo = "";
    [ObservableProperty] private string _eposta = "";

    [RelayCommand]
    private async Task OgrenciKaydetAsync()
    {
        if (Secilen is null) return;
        // TcNo and Eposta are trimmed and sent as null when blank; AdSoyad and Telefon are sent
        // exactly as typed. The list is not refreshed afterwards.
        var sonuc = await _api.PutAsync<bool>($"/api/kayit/ogrenciler/{Secilen.Id}",
            new OgrenciGuncelleIstek(AdSoyad,
                string.IsNullOrWhiteSpace(TcNo) ? null : TcNo.Trim(),
                string.IsNullOrWhiteSpace(Eposta) ? null : Eposta.Trim(),
                Telefon));
        Durum = sonuc.Ok ? "Öğrenci bilgileri kaydedildi." : sonuc.Hata;
    }

    // ---- Tahsilat ----
    [ObservableProperty] private string _tahsilatTutar = "";
    /// <summary>
    /// The default payment method is the first option in Yontemler.
    /// </summary>
    [ObservableProperty] private YontemSecenek _secilenYontem = Yontemler[0];
    [ObservableProperty] private string _makbuzNo = "";

    public static IReadOnlyList<YontemSecenek> Yontemler { get; } =
    [
        new("Nakit", OdemeYontemi.Nakit),
        new("Havale/EFT", OdemeYontemi.Havale),
        new("Kredi kartı", OdemeYontemi.KrediKarti),
    ];

    [RelayCommand]
    private async Task TahsilatYapAsync()
    {
        if (SecilenKayit is null) { Durum = "Önce bir kayıt seçin."; return; }
        // Parsing uses the current culture, so the number format follows the machine's settings;
        // zero, negative or unparsable amounts are rejected before any request.
        if (!decimal.TryParse(TahsilatTutar, out var tutar) || tutar <= 0)
        {
            Durum = "Geçerli bir tutar girin.";
            return;
        }
        Mesgul = true;
        // A null installment id sends the payment without naming a specific installment.
        var sonuc = await _api.PostAsync<TahsilatSonucu>("/api/odeme/tahsilat",
            new TahsilatIstek(SecilenKayit.Id, SecilenTaksit?.Id, tutar,
                SecilenYontem.Yontem,
                string.IsNullOrWhiteSpace(MakbuzNo) ? null : MakbuzNo.Trim(),
                null));
        Mesgul = false;
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        // Boş makbuz numarası mesaja yazılmaz.
        var makbuz = sonuc.Veri!.MakbuzNo;
        Durum = makbuz is { Length: > 0 }
            ? $"{tutar:N2} ₺ tahsil edildi. Makbuz no: {makbuz}"
            : $"{tutar:N2} ₺ tahsil edildi.";
        // Amount and receipt fields are cleared only after a successful collection, so a failed
        // attempt can be retried as typed.
        TahsilatTutar = "";
        MakbuzNo = "";
        await TumunuYenileAsync();
    }

    // ---- Sertifika ----
    public static IReadOnlyList<SertifikaSecenek> SertifikaSecenekleri { get; } =
    [
        new("Bekliyor", SertifikaDurumu.Bekliyor),
        new("Tamamlandı", SertifikaDurumu.Tamamlandi),
        new("Basıldı", SertifikaDurumu.Basildi),
        new("Teslim Edildi", SertifikaDurumu.TeslimEdildi),
    ];

    /// <summary>
    /// Starts at the first option (Bekliyor) and is replaced whenever the selected registration
    /// changes.
    /// </summary>
    [ObservableProperty] private SertifikaSecenek _secilenSertifika = SertifikaSecenekleri[0];

    [RelayCommand]
    private async Task SertifikaGuncelleAsync()
    {
        if (SecilenKayit is null) return;
        var sonuc = await _api.PutAsync<bool>(
            $"/api/kayit/kayitlar/{SecilenKayit.Id}/sertifika",
            new SertifikaGuncelleIstek(SecilenSertifika.Durum));
        Durum = sonuc.Ok ? "Sertifika durumu güncellendi." : sonuc.Hata;
        // Only a successful update triggers the full refresh.
        if (sonuc.Ok) await TumunuYenileAsync();
    }

    // ---- Belge (sertifika kaydı no + geçerlilik) ----
    /// <summary>Sertifika belgesi: belge no, veriliş ve geçerlilik tarihi.</summary>
    [ObservableProperty] private string _belgeNo = "";
    [ObservableProperty] private DateTimeOffset? _belgeVerilis = DateTimeOffset.Now;
    [ObservableProperty] private DateTimeOffset? _belgeGecerlilik; // null → süresiz

    [RelayCommand]
    private async Task BelgeKaydetAsync()
    {
        if (SecilenKayit is null) { Durum = "Önce bir kayıt seçin."; return; }
        if (string.IsNullOrWhiteSpace(BelgeNo))
        {
            Durum = "Belge numarası zorunludur.";
            return;
        }
        Mesgul = true;
        var sonuc = await _api.PostAsync<SertifikaDto>(
            $"/api/kayit/kayitlar/{SecilenKayit.Id}/belge",
            new SertifikaKaydetIstek(
                BelgeNo.Trim(),
                (BelgeVerilis ?? DateTimeOffset.UtcNow).UtcDateTime,
                BelgeGecerlilik?.UtcDateTime));
        Mesgul = false;
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        // The message uses the number and validity date returned by the server, not the form
        // values.
        Durum = sonuc.Veri!.GecerlilikSonu is { } c
            ? $"Belge işlendi: {sonuc.Veri.BelgeNo} — geçerlilik {c:dd.MM.yyyy}."
            : $"Belge işlendi: {sonuc.Veri.BelgeNo} (süresiz).";
        await TumunuYenileAsync();
    }

    // ---- Taksit planı ----

    /// <summary>Seçili kayıt için ödeme planı (taksitler + ödemeler) sunucudan yüklenir.</summary>
    private async Task PlanYukleAsync(Guid? kayitId)
    {
        Taksitler.Clear();
        Odemeler.Clear();
        // The installment selection is dropped so a collection or promise cannot target an
        // installment from the previous plan.
        SecilenTaksit = null;
        if (kayitId is null) return;
        var sonuc = await _api.GetAsync<OdemePlaniDto>($"/api/odeme/kayitlar/{kayitId}/plan");
        if (!sonuc.Ok || SecilenKayit?.Id != kayitId) return; // yarış engeli
        foreach (var t in sonuc.Veri!.Taksitler) Taksitler.Add(t);
        foreach (var o in sonuc.Veri.Odemeler) Odemeler.Add(o);
    }

    // ---- Söz verilen tarih ----
    [ObservableProperty] private DateTimeOffset? _sozTarihi;

    [RelayCommand]
    private async Task SozKaydetAsync()
    {
        // A promised date always belongs to one installment, so nothing is sent until one is
        // selected.
        if (SecilenTaksit is null)
        {
            Durum = "Söz için listeden taksit seçin.";
            return;
        }
        var sonuc = await _api.PutAsync<bool>(
            $"/api/odeme/taksitler/{SecilenTaksit.Id}/soz",
            new SozIstek(SozTarihi?.UtcDateTime));
        Durum = sonuc.Ok ? "Söz verilen tarih kaydedildi." : sonuc.Hata;
        // Only the payment plan is reloaded, not the student list. Reloading the plan also clears
        // the installment selection.
        if (sonuc.Ok) await PlanYukleAsync(SecilenKayit?.Id);
    }

    // ---- İptal—iade ----
    [ObservableProperty] private string _iptalGerekce = "";
    /// <summary>
    /// The refund starts at "0", and a blank value is also read as 0 below.
    /// </summary>
    [ObservableProperty] private string _iadeTutar = "0";
    [ObservableProperty] private string _kesinti = ""; // boş → kurum oranı

    [RelayCommand]
    private async Task IptalEtAsync()
    {
        if (SecilenKayit is null) return;
        if (string.IsNullOrWhiteSpace(IptalGerekce))
        {
            Durum = "İptal gerekçesi zorunludur.";
            return;
        }
        // A blank refund counts as 0; an amount that cannot be parsed stops the cancellation,
        // which cannot be undone.
        if (!decimal.TryParse(string.IsNullOrWhiteSpace(IadeTutar) ? "0" : IadeTutar,
            out var iade))
        {
            Durum = "Geçerli bir iade tutarı girin.";
            return;
        }
        // A blank kesinti is sent as null (the institution's rate); text that cannot be parsed
        // stops the cancellation as well.
        decimal? kesinti = null;
        if (!string.IsNullOrWhiteSpace(Kesinti))
        {
            if (!decimal.TryParse(Kesinti, out var k)) { Durum = "Geçerli bir kesinti girin."; return; }
            kesinti = k;
        }
        Mesgul = true;
        var sonuc = await _api.PostAsync<IptalSonucu>(
            $"/api/kayit/kayitlar/{SecilenKayit.Id}/iptal",
            new KayitIptalIstek(IptalGerekce.Trim(), iade, kesinti));
        Mesgul = false;
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        // The message depends on the deduction returned by the server. For example, a deduction of
        // 150 shows the deduction and the net refund; a deduction of 0 shows the short message.
        Durum = sonuc.Veri!.Kesinti > 0
            ? $"Kayıt iptal edildi. Kesinti {sonuc.Veri.Kesinti:N2} ₺, net iade {sonuc.Veri.NetIade:N2} ₺."
            : "Kayıt iptal edildi; kalan borç kapatıldı.";
        await TumunuYenileAsync();
    }

    // ---- Birleştir (çift kart toparlama) ----
    [RelayCommand]
    private async Task BirlestirAsync()
    {
        if (Secilen is null) return;
        if (Birlestirilecek is null)
        {
            Durum = "Birleştirilecek öğrenciyi seçin.";
            return;
        }
        // Merging a student into itself is refused before any request is made.
        if (Birlestirilecek.Id == Secilen.Id)
        {
            Durum = "Bir öğrenci kendisiyle birleştirilemez.";
            return;
        }
        Mesgul = true;
        // The response body is not used; only success or failure matters.
        var sonuc = await _api.PostAsync<object>(
            $"/api/kayit/ogrenciler/{Secilen.Id}/birlestir",
            new OgrenciBirlestirIstek(Birlestirilecek.Id));
        Mesgul = false;
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        // The merged student's name is read before Birlestirilecek is cleared on the next line.
        Durum = $"{Birlestirilecek.AdSoyad} bu karta birleştirildi; kayıtları taşındı.";
        Birlestirilecek = null;
        await TumunuYenileAsync();
    }

    /// <summary>Listeyi yeniden çeker ve öğrenci ile kayıt seçimini korur.</summary>
    private async Task TumunuYenileAsync()
    {
        // Ids are captured before AraAsync, because the search replaces the list and the detail
        // objects with new instances.
        var seciliOgrenci = Secilen?.Id;
        var seciliKayit = SecilenKayit?.Id;
        // The success message of the action that asked for the refresh is kept on screen.
        var durum = Durum;
        // AraAsync sets Durum to null when it finds students, which is why the saved message is
        // put back at the end.
        await AraAsync();
        // Secilen is cleared first, so an equal record (e.g. after a certificate change) still
        // reloads the detail. The detail load is then awaited before the kayıt is looked up; if
        // the kayıt is not found, the first active one that the load selected stays.
        Secilen = null;
        // If the student is no longer in the list (for example, after a merge removed it), Secilen
        // stays null and the detail stays empty.
        Secilen = Liste.FirstOrDefault(o => o.Id == seciliOgrenci);
        await _detayYukleme;
        if (seciliKayit is not null)
            SecilenKayit = Kayitlar.FirstOrDefault(k => k.Id == seciliKayit) ?? SecilenKayit;
        // The saved message comes back only if nothing else has set Durum since. An error from the
        // new search, for example, stays on screen instead.
        Durum ??= durum;
    }
}
