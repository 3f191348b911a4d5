/*
 * Drives the user administration form: it loads branches and users from the API, and it creates or
 * updates a user or resets a password. Picking a user from the list fills the form through
 * OnSecilenChanged. Yeni switches the form to create mode. YeniMi decides whether saving posts a
 * create request or puts an update for Secilen. Each save ends by reloading the list, which
 * selects the edited user again. The caller supplies Roller, and this class never loads it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaRel.Desktop.Services;
using ObsaRel.Shared.Dtos;

namespace ObsaRel.Desktop.ViewModels.Yetki;

public partial class KullanicilarViewModel : ObservableObject
{
    private readonly ApiClient _api;

    public ObservableCollection<KullaniciDto> Liste { get; } = new();
    public ObservableCollection<RolDto> Roller { get; }
    /// <summary>Şube atama seçenekleri.</summary>
    public ObservableCollection<SubeDto> Subeler { get; } = new();

    [ObservableProperty] private SubeDto? _secilenSube;
    [ObservableProperty] private KullaniciDto? _secilen;
    [ObservableProperty] private bool _yeniMi = true;
    [ObservableProperty] private string _eposta = "";
    [ObservableProperty] private string _adSoyad = "";
    [ObservableProperty] private RolDto? _secilenRol;
    [ObservableProperty] private bool _aktif = true;
    [ObservableProperty] private string _sifre = "";
    [ObservableProperty] private string? _durum;
    [ObservableProperty] private bool _mesgul;

    public KullanicilarViewModel(ApiClient api, ObservableCollection<RolDto> roller)
    {
        _api = api;
        Roller = roller;
    }

    public async Task YukleAsync()
    {
        // Branches are fetched only while the collection is empty, so later reloads reuse them. A
        // failed fetch leaves it empty, and the next load tries again.
        if (Subeler.Count == 0)
        {
            var subeler = await _api.GetAsync<List<SubeDto>>("/api/katalog/subeler");
            if (subeler.Ok) foreach (var s in subeler.Veri!) Subeler.Add(s);
        }

        var sonuc = await _api.GetAsync<List<KullaniciDto>>("/api/yetki/kullanicilar");
        // On failure the current list is left untouched and only the error is shown.
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        // Clear() drops a bound list's selection; the user being edited is selected again and the
        // save message kept.
        var (secili, durum) = (Secilen?.Id, Durum);
        Liste.Clear();
        foreach (var k in sonuc.Veri!) Liste.Add(k);
        // Assigning Secilen runs OnSecilenChanged, which clears Durum. That is why Durum is put
        // back on the next line. A missing or null id gives null.
        Secilen = Liste.FirstOrDefault(k => k.Id == secili);
        Durum = durum;
    }

    /// <summary>Form "Yeni kullanıcı" moduna alınır.</summary>
    [RelayCommand]
    private void Yeni()
    {
        Secilen = null;
        YeniMi = true;
        Eposta = "";
        AdSoyad = "";
        // Prefers the first non-system role and falls back to any first role. It gives null when
        // Roller is empty.
        SecilenRol = Roller.FirstOrDefault(r => !r.SistemRolu) ?? Roller.FirstOrDefault();
        SecilenSube = null;
        Aktif = true;
        Sifre = "";
        Durum = "Yeni kullanıcı: bilgileri doldurup kaydedin.";
    }

    [RelayCommand]
    private async Task KaydetAsync()
    {
        if (SecilenRol is null) { Durum = "Bir rol seçin."; return; }
        Mesgul = true;
        // Email and password are sent only on create. An update carries name, role, active flag
        // and branch.
        if (YeniMi)
        {
            var sonuc = await _api.PostAsync<KullaniciDto>("/api/yetki/kullanicilar",
                new KullaniciOlusturIstek(Eposta, AdSoyad, Sifre, SecilenRol.Id, SecilenSube?.Id));
            Durum = sonuc.Ok ? "Kullanıcı oluşturuldu." : sonuc.Hata;
        }
        else if (Secilen is not null)
        {
            var sonuc = await _api.PutAsync<KullaniciDto>($"/api/yetki/kullanicilar/{Secilen.Id}",
                new KullaniciGuncelleIstek(AdSoyad, SecilenRol.Id, Aktif, SecilenSube?.Id));
            Durum = sonuc.Ok ? "Kullanıcı güncellendi." : sonuc.Hata;
        }
        Mesgul = false;
        await YukleAsync();
    }

    [RelayCommand]
    private async Task SifreSifirlaAsync()
    {
        // A reset needs an existing selected user. Sifre is the new password, and it is cleared
        // only on success.
        if (Secilen is null || YeniMi) { Durum = "Önce listeden bir kullanıcı seçin."; return; }
        Mesgul = true;
        var sonuc = await _api.PostAsync<bool>(
            $"/api/yetki/kullanicilar/{Secilen.Id}/sifre-sifirla", new SifreSifirlaIstek(Sifre));
        Mesgul = false;
        Durum = sonuc.Ok ? "Şifre sıfırlandı." : sonuc.Hata;
        if (sonuc.Ok) Sifre = "";
    }

    partial void OnSecilenChanged(KullaniciDto? value)
    {
        Durum = null;
        Sifre = "";
        // A null selection clears only status and password and leaves the other fields as they
        // were.
        if (value is null) return;
        YeniMi = false;
        Eposta = value.Eposta;
        AdSoyad = value.AdSoyad;
        SecilenRol = Roller.FirstOrDefault(r => r.Id == value.RolId);
        // A SubeId that is not among the loaded Subeler leaves no branch selected, and the role
        // lookup above works the same way.
        SecilenSube = value.SubeId is { } sid ? Subeler.FirstOrDefault(s => s.Id == sid) : null;
        Aktif = value.Aktif;
    }
}
