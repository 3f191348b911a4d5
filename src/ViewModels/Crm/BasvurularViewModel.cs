/*
 * Drives the applications screen of a CRM desktop client. The constructor loads the user, reason
 * and active training lists once, then fetches the application list using the status filter, the
 * search text and the "to call" flag. Selecting a row releases the previous row's lock and takes
 * one for the new row. It also refills the editor fields and loads the row's detail and extra
 * fields in parallel. Commands post calls, edits, assignments, new applications and conversions to
 * enrollment. Push events from the notification service are moved to the UI thread and merged into
 * Liste by Id.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Threading;
using ObsaRel.Desktop.Services;
using ObsaRel.Shared.Crm;
using ObsaRel.Shared.Dtos;
using ObsaRel.Shared.Kayit;
using ObsaRel.Shared.Listeler;
using ObsaRel.Shared.OzelAlan;

namespace ObsaRel.Desktop.ViewModels.Crm;

public partial class BasvurularViewModel : ObservableObject
{
    private readonly ApiClient _api;
    private readonly BildirimServisi _bildirim;
    /// <summary>
    /// Id of the row whose lock was last requested, kept so the next selection change can release
    /// it.
    /// </summary>
    private Guid? _acikBasvuruId;

    /// <summary>
    /// Starts on the entry with a null Durum, so the first fetch sends no status parameter.
    /// </summary>
    [ObservableProperty] private DurumFiltre _secilenFiltre = DurumFiltreleri[0];
    [ObservableProperty] private string _arama = "";
    [ObservableProperty] private bool _sadeceAranacaklar;
    [ObservableProperty] private BasvuruSatiri? _secilen;
    [ObservableProperty] private string? _durumMesaji;
    [ObservableProperty] private bool _mesgul;

    // Detay editörü alanları
    [ObservableProperty] private string _duzenlenenAd = "";
    [ObservableProperty] private bool _kvkkRiza;
    [ObservableProperty] private bool _pazarlamaIzni;
    [ObservableProperty] private KullaniciOzetDto? _secilenKullanici;
    /// <summary>
    /// Defaults to a non-Vazgecti target, so NedenGorunur starting as false matches it without the
    /// change hook having run.
    /// </summary>
    [ObservableProperty] private DurumHedef _yeniDurum = DurumHedefleri[0];
    [ObservableProperty] private string _aramaNotu = "";
    [ObservableProperty] private ListeOgesiDto? _secilenNeden;
    [ObservableProperty] private DateTimeOffset? _tekrarAramaTarihi;
    [ObservableProperty] private bool _nedenGorunur;

    // Yeni başvuru alanları
    [ObservableProperty] private string _yeniTelefon = "";
    [ObservableProperty] private string _yeniAd = "";
    [ObservableProperty] private string _yeniKaynak = "";
    [ObservableProperty] private string _yeniMesaj = "";

    // İlgilenilen eğitim
    [ObservableProperty] private EgitimDto? _ilgilenilenEgitim;

    // Başvuru'dan Kayıt Oluştur — varolan kayıt akışı
    [ObservableProperty] private EgitimDto? _donusumEgitim;
    [ObservableProperty] private string _donusumUcret = "";
    /// <summary>
    /// Kept as text and parsed in DonusturAsync; a blank down payment counts as 0 there.
    /// </summary>
    [ObservableProperty] private string _donusumPesinat = "0";
    [ObservableProperty] private string _donusumTaksit = "1";
    [ObservableProperty] private string _donusumTcNo = "";

    public ObservableCollection<BasvuruSatiri> Liste { get; } = new();
    public ObservableCollection<MesajDto> Mesajlar { get; } = new();
    public ObservableCollection<AramaDto> Aramalar { get; } = new();
    public ObservableCollection<KullaniciOzetDto> Kullanicilar { get; } = new();
    public ObservableCollection<EgitimDto> Egitimler { get; } = new();
    public ObservableCollection<OzelAlanSatiri> EkBilgiler { get; } = new();
    public ObservableCollection<ListeOgesiDto> Nedenler { get; } = new();

    /// <summary>
    /// Computed and not raised automatically, so EkBilgiYukleAsync calls OnPropertyChanged for it
    /// by hand after changing EkBilgiler.
    /// </summary>
    public bool EkBilgiVar => EkBilgiler.Count > 0;

    public static IReadOnlyList<DurumFiltre> DurumFiltreleri { get; } = new[]
    {
        new DurumFiltre("Tüm durumlar", null),
        new DurumFiltre("Yeni", BasvuruDurumu.Yeni),
        new DurumFiltre("Arandı", BasvuruDurumu.Arandi),
        new DurumFiltre("Ulaşılamadı", BasvuruDurumu.UlasilamadiSonrakiGun),
        new DurumFiltre("İlgileniyor", BasvuruDurumu.Ilgililiyor),
        new DurumFiltre("Kayıt Oldu", BasvuruDurumu.KayitOldu),
        new DurumFiltre("Vazgeçti", BasvuruDurumu.Vazgecti)
    };

    public static IReadOnlyList<DurumHedef> DurumHedefleri { get; } = new[]
    {
        new DurumHedef("Arandı", BasvuruDurumu.Arandi),
        new DurumHedef("Ulaşılamadı", BasvuruDurumu.UlasilamadiSonrakiGun),
        new DurumHedef("İlgileniyor", BasvuruDurumu.Ilgililiyor),
        new DurumHedef("Kayıt Oldu", BasvuruDurumu.KayitOldu),
        new DurumHedef("Vazgeçti", BasvuruDurumu.Vazgecti)
    };

    /// <summary>
    /// These flags are fixed at construction from the permission list by prefix match, so any
    /// permission whose name begins with, for example, "Basvurular.Ata" turns AtamaGorunur on.
    /// </summary>
    public bool AtamaGorunur { get; }
    public bool AramaGorunur { get; }
    public bool NotEkleGorunur { get; }
    public bool DonusumGorunur { get; }
    // Telefonla gelen başvuruyu havuza eklemek, arama kaydı yetkisiyle.
    public bool BasvuruEkleyebilir => AramaGorunur;

    public BasvurularViewModel(ApiClient api, BildirimServisi bildirim, List<string> izinler)
    {
        _api = api;
        _bildirim = bildirim;
        AtamaGorunur = izinler.Any(i => i.StartsWith("Basvurular.Ata"));
        AramaGorunur = izinler.Any(i => i.StartsWith("Basvurular.Ara"));
        NotEkleGorunur = izinler.Any(i => i.StartsWith("Basvurular.NotEkle"));
        DonusumGorunur = izinler.Any(i => i.StartsWith("Kayitlar.Olustur"));

        // Handlers are posted to the UI thread because they change bound collections and row
        // properties; the lambdas capture this view model.
        _bildirim.YeniBasvuru += dto => Dispatcher.UIThread.Post(() => YeniBasvuruGeldi(dto));
        _bildirim.BasvuruGuncellendi += dto => Dispatcher.UIThread.Post(() => BasvuruGuncellendi(dto));
        _bildirim.BasvuruAcildi += (id, ad) => Dispatcher.UIThread.Post(() => KilitGuncelle(id, ad));
        _bildirim.BasvuruKapandi += id => Dispatcher.UIThread.Post(() => KilitGuncelle(id, null));

        // Not awaited, so the constructor returns before any list is filled.
        _ = IlkYuklemeAsync();
    }

    /// <summary>
    /// The reference lists are loaded before the first fetch so that OnSecilenChanged can match
    /// AtananId and EgitimId against Kullanicilar and Egitimler. A failed call leaves that list
    /// empty and loading goes on.
    /// </summary>
    private async Task IlkYuklemeAsync()
    {
        var kul = await _api.GetAsync<List<KullaniciOzetDto>>("/api/crm/kullanicilar");
        if (kul.Ok) foreach (var k in kul.Veri!) Kullanicilar.Add(k);
        var neden = await _api.GetAsync<List<ListeOgesiDto>>("/api/listeler?liste=VazgecmeNedeni");
        if (neden.Ok) foreach (var n in neden.Veri!) Nedenler.Add(n);
        var egt = await _api.GetAsync<List<EgitimDto>>("/api/katalog/egitimler?sadeceAktif=true");
        if (egt.Ok) foreach (var e in egt.Veri!) Egitimler.Add(e);
        await YenileAsync();
    }

    [RelayCommand]
    private async Task DonusturAsync()
    {
        if (Secilen is null) return;
        if (DonusumEgitim is null) { DurumMesaji = "Dönüşüm için eğitim seçin."; return; }
        // The fee must parse and be above zero, so "0" or "abc" stops here with a message.
        if (!decimal.TryParse(DonusumUcret, out var ücret) || ücret <= 0)
        { DurumMesaji = "Geçerli bir anlaşılan ücret girin."; return; }
        // A blank down payment becomes "0" before parsing; negatives are rejected, and zero is
        // allowed.
        if (!decimal.TryParse(string.IsNullOrWhiteSpace(DonusumPesinat) ? "0" : DonusumPesinat, out var pesinat) || pesinat < 0)
        { DurumMesaji = "Geçerli bir peşinat girin."; return; }
        // Only negatives are rejected, so an instalment count of 0 passes through to the request.
        if (!int.TryParse(DonusumTaksit, out var taksit) || taksit < 0)
        { DurumMesaji = "Geçerli bir taksit sayısı girin."; return; }
        Mesgul = true;
        // The name falls back from the edited name to the row's stored Ad and then to "İsimsiz".
        var sonuc = await _api.PostAsync<object>("/api/kayit/donusum", new DonusumIstek(
            Secilen.Dto.Id,
            string.IsNullOrWhiteSpace(DuzenlenenAd) ? Secilen.Dto.Ad ?? "İsimsiz" : DuzenlenenAd.Trim(),
            string.IsNullOrWhiteSpace(DonusumTcNo) ? null : DonusumTcNo.Trim(),
            null,
            DonusumEgitim.Id,
            ücret,
            pesinat,
            taksit,
            null));
        // Busy is cleared before the result is checked, so it resets on both success and failure.
        Mesgul = false;
        if (!sonuc.Ok) { DurumMesaji = sonuc.Hata; return; }
        // Yenileme durum satırını sıfırladığı için mesaj ondan sonra yazılır.
        await YenileAsync();
        DurumMesaji = "🎉 Kayıt oluşturuldu; öğrenci kartı Öğrenciler ekranında.";
    }

    [RelayCommand]
    private async Task YenileAsync()
    {
        Mesgul = true;
        var yol = "/api/crm/basvurular?";
        // The query is built with a trailing separator after each part, and TrimEnd removes
        // leftovers. With no filters the path becomes "/api/crm/basvurular". With search "ali"
        // plus the flag it becomes "?arama=ali&aranacaklar=true".
        if (SecilenFiltre.Durum is { } d) yol += $"durum={(int)d}&";
        if (!string.IsNullOrWhiteSpace(Arama)) yol += $"arama={Uri.EscapeDataString(Arama.Trim())}&";
        if (SadeceAranacaklar) yol += "aranacaklar=true";
        var sonuc = await _api.GetAsync<List<BasvuruDto>>(yol.TrimEnd('&', '?'));
        Mesgul = false;
        // On failure the current list stays as it was and only the message changes.
        if (!sonuc.Ok) { DurumMesaji = sonuc.Hata; return; }
        Liste.Clear();
        foreach (var b in sonuc.Veri!) Liste.Add(new BasvuruSatiri(b));
        // Overwrites any earlier message, which is why callers write their own message after
        // awaiting this.
        DurumMesaji = Liste.Count == 0 ? "Kayıt bulunamadı." : null;
    }

    /// <summary>
    /// Only the status filter and the flag reload automatically; a change to the search text waits
    /// for the refresh command.
    /// </summary>
    partial void OnSecilenFiltreChanged(DurumFiltre value) => _ = YenileAsync();
    partial void OnSadeceAranacaklarChanged(bool value) => _ = YenileAsync();

    partial void OnSecilenChanged(BasvuruSatiri? value)
    {
        // Önceki açık kaydın kilidini bırak
        if (_acikBasvuruId is { } eski) _ = _bildirim.BasvuruKapatAsync(eski);
        _acikBasvuruId = value?.Dto.Id;
        if (_acikBasvuruId is { } a) _ = _bildirim.BasvuruAcAsync(a);

        // A null selection resets every editor field to empty or false.
        DuzenlenenAd = value?.Dto.Ad ?? "";
        KvkkRiza = value?.Dto.KvkkRiza ?? false;
        PazarlamaIzni = value?.Dto.PazarlamaIzni ?? false;
        // If the user list has not loaded yet, the lookup yields null and the picker shows no
        // assignee.
        SecilenKullanici = value?.Dto.AtananId is { } id
            ? Kullanicilar.FirstOrDefault(k => k.Id == id)
            : null;
        AramaNotu = "";
        TekrarAramaTarihi = null;
        SecilenNeden = null;
        IlgilenilenEgitim = value?.Dto.EgitimId is { } egId
            ? Egitimler.FirstOrDefault(e => e.Id == egId)
            : null;
        // Fills the conversion training only when none is chosen, so a choice carries over to
        // later rows; the assignment also triggers OnDonusumEgitimChanged, which prefills the fee.
        DonusumEgitim ??= IlgilenilenEgitim;
        DonusumTcNo = "";
        // Both loads run concurrently; each one drops its result if the selection has moved on by
        // the time the call returns.
        _ = DetayYukleAsync(value?.Dto.Id);
        _ = EkBilgiYukleAsync(value?.Dto.Id);
    }

    partial void OnYeniDurumChanged(DurumHedef value)
    {
        // The reason picker is shown only for the Vazgecti target, matching the check in
        // AramayiKaydetAsync.
        NedenGorunur = value.Durum == BasvuruDurumu.Vazgecti;
    }

    partial void OnDonusumEgitimChanged(EgitimDto? value)
    {
        // The fee is overwritten only when the training has a current price. "0.##" drops trailing
        // zeros, so 1200 becomes "1200" and 1250.50 becomes "1250.5".
        if (value?.GuncelFiyat is { } f)
            DonusumUcret = f.EgitimUcreti.ToString("0.##");
    }

    private async Task EkBilgiYukleAsync(Guid? basvuruId)
    {
        // The list is cleared and notified first, so the extra-info section hides while the new
        // values load.
        EkBilgiler.Clear();
        OnPropertyChanged(nameof(EkBilgiVar));
        if (basvuruId is null) return;
        var sonuc = await _api.GetAsync<List<OzelAlanDegerDto>>($"/api/ozel-alanlar/degerler/Basvuru/{basvuruId}");
        // Drops a stale response if another row was selected during the call.
        if (!sonuc.Ok || Secilen?.Dto.Id != basvuruId) return;
        foreach (var d in sonuc.Veri!) EkBilgiler.Add(new OzelAlanSatiri(d));
        OnPropertyChanged(nameof(EkBilgiVar));
    }

    [RelayCommand]
    private async Task EkBilgiKaydetAsync()
    {
        if (Secilen is null) return;
        // Collects the names of required fields left blank and lists them all in one message.
        var bos = EkBilgiler.Where(a => a.ZorunluAmaBos).Select(a => a.Ad).ToList();
        if (bos.Count > 0)
        {
            DurumMesaji = "Zorunlu alanlar boş: " + string.Join(", ", bos);
            return;
        }
        // Sends every field's current value, not only the ones that changed.
        var istek = new OzelAlanDegerKaydetIstek(EkBilgiler.Select(a => new OzelAlanDegeriIstek(a.TanimId, a.Deger)).ToList());
        var sonuc = await _api.PutAsync<bool>($"/api/ozel-alanlar/degerler/Basvuru/{Secilen.Dto.Id}", istek);
        DurumMesaji = sonuc.Ok ? "Ek bilgiler kaydedildi." : sonuc.Hata;
    }

    private async Task DetayYukleAsync(Guid? id)
    {
        Mesajlar.Clear();
        Aramalar.Clear();
        if (id is null) return;
        var sonuc = await _api.GetAsync<BasvuruDetayDto>($"/api/crm/basvurular/{id}");
        // Same stale-response guard as EkBilgiYukleAsync.
        if (!sonuc.Ok || Secilen?.Dto.Id != id) return;
        foreach (var m in sonuc.Veri!.Mesajlar) Mesajlar.Add(m);
        foreach (var a in sonuc.Veri.Aramalar) Aramalar.Add(a);
    }

    [RelayCommand]
    private async Task AramayiKaydetAsync()
    {
        if (Secilen is not { } satir) return;
        // A give-up outcome without a reason is rejected before any request. The chosen reason is
        // sent whatever the target state is.
        if (YeniDurum.Durum == BasvuruDurumu.Vazgecti && SecilenNeden is null)
        {
            DurumMesaji = "Vazgeçme nedeni seçin (kayıp analizi için zorunlu).";
            return;
        }
        // The row is captured before the await, so the result updates the row the call was made
        // for even if the selection changes meanwhile.
        Mesgul = true;
        var sonuc = await _api.PostAsync<BasvuruDto>(
            $"/api/crm/basvurular/{satir.Dto.Id}/arama",
            new AramaEkleIstek(
                string.IsNullOrWhiteSpace(AramaNotu) ? null : AramaNotu.Trim(),
                YeniDurum.Durum,
                TekrarAramaTarihi?.UtcDateTime,
                SecilenNeden?.Id));
        Mesgul = false;
        if (!sonuc.Ok) { DurumMesaji = sonuc.Hata; return; }
        // Replacing Dto on the existing row object updates it in place without rebuilding the
        // list.
        satir.Dto = sonuc.Veri!;
        DurumMesaji = "Arama kaydedildi.";
        // Only the note is cleared; the callback date and reason stay for the next call.
        AramaNotu = "";
        // Messages and calls are reloaded so the new call appears in the history; a row selected
        // meanwhile has loaded its own.
        if (Secilen == satir) await DetayYukleAsync(satir.Dto.Id);
    }

    [RelayCommand]
    private async Task BilgileriKaydetAsync()
    {
        if (Secilen is not { } satir) return;
        // A blank name is sent as null rather than as an empty string.
        var sonuc = await _api.PutAsync<BasvuruDto>(
            $"/api/crm/basvurular/{satir.Dto.Id}",
            new BasvuruGuncelleIstek(
                string.IsNullOrWhiteSpace(DuzenlenenAd) ? null : DuzenlenenAd.Trim(),
                KvkkRiza,
                PazarlamaIzni,
                IlgilenilenEgitim?.Id));
        DurumMesaji = sonuc.Ok ? "Bilgiler kaydedildi." : sonuc.Hata;
        if (sonuc.Ok) satir.Dto = sonuc.Veri!;
    }

    [RelayCommand]
    private async Task AtaAsync()
    {
        if (Secilen is not { } satir) return;
        var sonuc = await _api.PostAsync<BasvuruDto>(
            $"/api/crm/basvurular/{satir.Dto.Id}/ata",
            new AtamaIstek(SecilenKullanici?.Id));
        DurumMesaji = sonuc.Ok ? "Atama güncellendi." : sonuc.Hata;
        if (sonuc.Ok) satir.Dto = sonuc.Veri!;
    }

    [RelayCommand]
    private async Task YeniBasvuruOlusturAsync()
    {
        // Only the phone number is required; the other fields are sent as null when blank.
        if (string.IsNullOrWhiteSpace(YeniTelefon))
        {
            DurumMesaji = "Telefon gereklidir.";
            return;
        }
        var sonuc = await _api.PostAsync<BasvuruDto>("/api/crm/basvurular", new BasvuruOlusturIstek(
            YeniTelefon.Trim(),
            string.IsNullOrWhiteSpace(YeniAd) ? null : YeniAd.Trim(),
            string.IsNullOrWhiteSpace(YeniKaynak) ? null : YeniKaynak.Trim(),
            string.IsNullOrWhiteSpace(YeniMesaj) ? null : YeniMesaj.Trim()));
        if (!sonuc.Ok) { DurumMesaji = sonuc.Hata; return; }
        DurumMesaji = "Başvuru eklendi.";
        YeniTelefon = YeniAd = YeniKaynak = YeniMesaj = "";
        // Merges the new application through the same path as a push update, so it is added at the
        // top or, if a push already added it, updated in place.
        BasvuruGuncellendi(sonuc.Veri!);
    }

    // ---- SignalR olayları ----

    private void YeniBasvuruGeldi(BasvuruDto dto)
    {
        // Listede yoksa listenin üstüne ekle
        var mevcut = Liste.FirstOrDefault(s => s.Dto.Id == dto.Id);
        // A push for an application already in the list, such as one this client just created,
        // updates it silently without the notice.
        if (mevcut is not null)
        {
            mevcut.Dto = dto;
            return;
        }
        Liste.Insert(0, new BasvuruSatiri(dto));
        // The notice falls back to the phone number when the name is null.
        DurumMesaji = "🔔 Yeni başvuru: " + (dto.Ad ?? dto.Telefon);
    }

    private void BasvuruGuncellendi(BasvuruDto dto)
    {
        var mevcut = Liste.FirstOrDefault(s => s.Dto.Id == dto.Id);
        // An update for an id not in the list is inserted at the top, whatever the current filter
        // is.
        if (mevcut is null)
        {
            Liste.Insert(0, new BasvuruSatiri(dto));
            return;
        }
        mevcut.Dto = dto;
    }

    /// <summary>
    /// A null gorusen clears the lock display; ids not in Liste are ignored.
    /// </summary>
    private void KilitGuncelle(Guid id, string? gorusen)
    {
        var satir = Liste.FirstOrDefault(s => s.Dto.Id == id);
        if (satir is not null) satir.Gorusen = gorusen;
    }
}

/// <summary>
/// A null Durum means the list is fetched without a status filter.
/// </summary>
public sealed record DurumFiltre(string Ad, BasvuruDurumu? Durum);
/// <summary>
/// Durum is non-nullable here because saving a call always sets a concrete status.
/// </summary>
public sealed record DurumHedef(string Ad, BasvuruDurumu Durum);
