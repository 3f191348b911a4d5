/*
 * Drives a platform administration screen for institutions: it loads institution summaries from
 * the platform API, creates an institution with an admin account and chosen modules, and edits the
 * selected institution's details and licenses. Each command that sends a request sets Mesgul
 * around the call, writes failures to Durum, and reloads the list after success. Selecting an
 * institution copies its values into the edit fields and license checkboxes through
 * OnSecilenChanged, so the save commands send whatever those fields then hold.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaRel.Desktop.Services;
using ObsaRel.Shared.Platform;

namespace ObsaRel.Desktop.ViewModels.Ayar;

public partial class PlatformViewModel : ObservableObject
{
    private readonly ApiClient _api;

    public ObservableCollection<KurumOzetDto> Liste { get; } = new();
    public ObservableCollection<ModulSecim> YeniModuller { get; } = new();
    public ObservableCollection<ModulSecim> LisansSecimleri { get; } = new();

    [ObservableProperty] private KurumOzetDto? _secilen;
    [ObservableProperty] private string? _durum;
    [ObservableProperty] private bool _mesgul;

    // Yeni kurum formu
    [ObservableProperty] private string _yeniKod = "";
    [ObservableProperty] private string _yeniAd = "";
    [ObservableProperty] private string _yeniAdminEposta = "";
    [ObservableProperty] private string _yeniAdminSifre = "";

    // Düzenleme
    [ObservableProperty] private string _kullaniciLimiti = "";
    [ObservableProperty] private string _duzAd = "";
    [ObservableProperty] private bool _duzAktif = true;
    [ObservableProperty] private string _duzWebhookSecret = "";

    public PlatformViewModel(ApiClient api)
    {
        _api = api;
        // Each catalog entry gets two separate selection objects: new-institution modules start
        // checked, while license choices start unchecked until a selection fills them.
        foreach (var (k, a) in ModulKatalogu.Tumu)
        {
            YeniModuller.Add(new ModulSecim(k, a) { Secili = true });
            LisansSecimleri.Add(new ModulSecim(k, a));
        }
        // Started without awaiting, so the list loads in the background after construction.
        _ = YenileAsync();
    }

    [RelayCommand]
    private async Task YenileAsync()
    {
        Mesgul = true;
        var sonuc = await _api.GetAsync<List<KurumOzetDto>>("/api/platform/kurumlar");
        Mesgul = false;
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        // The previous selection's id is kept so the same institution stays selected after the
        // reload; if it is gone, the first one is chosen, or null when the list is empty.
        var seciliId = Secilen?.Id;
        Liste.Clear();
        foreach (var k in sonuc.Veri!) Liste.Add(k);
        Secilen = Liste.FirstOrDefault(k => k.Id == seciliId) ?? Liste.FirstOrDefault();
    }

    [RelayCommand]
    private async Task KurumOlusturAsync()
    {
        Mesgul = true;
        var sonuc = await _api.PostAsync<object>("/api/platform/kurumlar",
            new KurumOlusturIstek(YeniKod, YeniAd, YeniAdminEposta, YeniAdminSifre, null,
                YeniModuller.Where(m => m.Secili).Select(m => m.Ad).ToList()));
        Mesgul = false;
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        // Built before the form fields are cleared on the next line, so the message still shows
        // the entered code; set after the reload, whose reselection clears Durum.
        var mesaj = $"🎉 {YeniKod.ToUpperInvariant()} kurumu açıldı; yönetici hesabı hazır.";
        YeniKod = YeniAd = YeniAdminEposta = YeniAdminSifre = "";
        await YenileAsync();
        Durum = mesaj;
    }

    [RelayCommand]
    private async Task KurumKaydetAsync()
    {
        if (Secilen is null) return;
        Mesgul = true;
        // A blank or whitespace webhook secret is sent as null; any other value is trimmed first.
        var sonuc = await _api.PutAsync<bool>(
            $"/api/platform/kurumlar/{Secilen.Id}",
            new KurumGuncelleIstek(DuzAd, DuzAktif,
                string.IsNullOrWhiteSpace(DuzWebhookSecret) ? null : DuzWebhookSecret.Trim()));
        Mesgul = false;
        if (sonuc.Ok) await YenileAsync();
        // Set after the reload, because reselection in YenileAsync can clear Durum.
        Durum = sonuc.Ok ? "Kurum bilgileri kaydedildi." : sonuc.Hata;
    }

    [RelayCommand]
    private async Task LisansKaydetAsync()
    {
        if (Secilen is null) return;
        int? limit = null;
        // A blank field means no limit and sends null; "25" sends 25, while "0" or "abc" stops
        // here with a message before any request.
        if (!string.IsNullOrWhiteSpace(KullaniciLimiti))
        {
            if (!int.TryParse(KullaniciLimiti, out var l) || l < 1)
            { Durum = "Kullanıcı limiti en az 1 olmalıdır (sınırsız için boş bırakın)."; return; }
            limit = l;
        }
        Mesgul = true;
        var sonuc = await _api.PutAsync<object>(
            $"/api/platform/kurumlar/{Secilen.Id}/lisanslar",
            new LisansGuncelleIstek(LisansSecimleri.Where(m => m.Secili).Select(m => m.Ad).ToList(), limit));
        Mesgul = false;
        if (sonuc.Ok) await YenileAsync();
        Durum = sonuc.Ok ? "Lisanslar güncellendi; kurum kullanıcıları yeni girişte görür." : sonuc.Hata;
    }

    /// <summary>
    /// Produces 32 hex digits without hyphens; the value only reaches the server when KurumKaydet
    /// runs.
    /// </summary>
    [RelayCommand]
    private void SecretYenile() => DuzWebhookSecret = Guid.NewGuid().ToString("N");

    partial void OnSecilenChanged(KurumOzetDto? value)
    {
        Durum = null;
        DuzAd = value?.Ad ?? "";
        DuzAktif = value?.Aktif ?? true;
        DuzWebhookSecret = value?.WebhookSecret ?? "";
        KullaniciLimiti = value?.KullaniciLimiti?.ToString() ?? "";
        // Checks exactly the license boxes whose module names the institution holds; with no
        // selection all of them are cleared.
        foreach (var m in LisansSecimleri) m.Secili = value?.Moduller.Contains(m.Ad) ?? false;
    }
}
