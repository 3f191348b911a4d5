/*
 * Edits roles. It loads the permission catalog and the role list from the API and builds a
 * module-grouped matrix of permission rows once from the catalog. Those same rows are overwritten
 * with the selected role's scopes on every selection change. Saving sends every row whose scope is
 * not Yok, as a POST for a new role or a PUT for the selected one, then reloads the list and
 * reselects. Roles marked SistemRolu are refused for save and delete.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaRel.Desktop.Services;
using ObsaRel.Shared.Dtos;
using ObsaRel.Shared.Yetki;

namespace ObsaRel.Desktop.ViewModels.Yetki;

/// <summary>Roller: rol listesi + modül/izin matrisi üzerinden kapsam düzenleme.</summary>
public partial class RollerViewModel : ObservableObject
{
    private readonly ApiClient _api;
    /// <summary>
    /// Stays empty until YukleAsync gets both responses successfully; MatrisiKur reads only this
    /// list.
    /// </summary>
    private List<IzinTanimi> _katalog = new();

    public ObservableCollection<RolDto> Liste { get; } = new();
    public ObservableCollection<ModulGrubu> Gruplar { get; } = new();

    [ObservableProperty]
    private RolDto? secilen;

    [ObservableProperty]
    private string ad = "";

    [ObservableProperty]
    private string aciklama = "";

    [ObservableProperty]
    private bool duzenlenebilir = true;

    [ObservableProperty]
    private string? durum;

    [ObservableProperty]
    private bool mesgul;

    public RollerViewModel(ApiClient api)
    {
        _api = api;
    }

    public async Task YukleAsync()
    {
        Mesgul = true;
        var katalog = await _api.GetAsync<List<IzinTanimi>>("/api/yetki/izinler");
        var roller = await _api.GetAsync<List<RolDto>>("/api/yetki/roller");
        Mesgul = false;

        if (!katalog.Ok || !roller.Ok)
        {
            // When both calls fail, the catalog's error is shown, since ?? takes the first
            // non-null message.
            Durum = katalog.Hata ?? roller.Hata;
            return;
        }

        _katalog = katalog.Veri!;
        // The matrix must exist before Secilen is set below, because OnSecilenChanged writes
        // scopes into the existing rows.
        MatrisiKur();

        Liste.Clear();
        foreach (var r in roller.Veri!)
            Liste.Add(r);

        // An empty list yields null, which clears the form and sets every row to Yok.
        Secilen = Liste.FirstOrDefault();
    }

    /// <summary>Izin katalogundan modül gruplu, henüz işaretsiz matrisi kurar.</summary>
    private void MatrisiKur()
    {
        Gruplar.Clear();
        foreach (var modul in _katalog.GroupBy(i => i.Modul))
        {
            Gruplar.Add(new ModulGrubu(
                modul.Key,
                modul.Select(i => new IzinSatiri(i.Anahtar, i.Eylem)).ToList()));
        }
    }

    partial void OnSecilenChanged(RolDto? value)
    {
        Durum = null;
        Ad = value?.Ad ?? "";
        Aciklama = value?.Aciklama ?? "";
        // Sistem rolü korunaklı, düzenlemeye kapatılır.
        Duzenlenebilir = value is not { SistemRolu: true };

        // ToDictionary throws if a role lists the same IzinAnahtari twice.
        var mevcut = value?.Izinler
            .ToDictionary(i => i.IzinAnahtari, i => i.Kapsam) ?? new Dictionary<string, IzinKapsami>();

        // Any row missing from the role is reset to Yok, so marks from the previously selected
        // role never carry over.
        foreach (var satir in Gruplar.SelectMany(g => g.Satirlar))
            satir.Kapsam = mevcut.GetValueOrDefault(satir.Anahtar, IzinKapsami.Yok);
    }

    [RelayCommand]
    private void YeniRol()
    {
        // If Secilen is already null, no change fires, so the matrix rows keep their current
        // scopes.
        Secilen = null;
        Ad = "";
        Aciklama = "";
        Duzenlenebilir = true;
        // This is set after the reset because OnSecilenChanged clears Durum.
        Durum = "Yeni rol: adı girip izinleri işaretleyin, sonra kaydedin.";
    }

    [RelayCommand]
    private async Task KaydetAsync()
    {
        if (Secilen is { SistemRolu: true })
        {
            Durum = "Sistem rolü düzenlenemez.";
            return;
        }

        var istek = new RolKaydetIstek(
            Ad,
            string.IsNullOrWhiteSpace(Aciklama) ? null : Aciklama,
            Gruplar.SelectMany(g => g.Satirlar)
                   .Where(s => s.Kapsam != IzinKapsami.Yok)
                   .Select(s => new RolIzinDto(s.Anahtar, s.Kapsam))
                   .ToList());

        Mesgul = true;
        // A null Secilen means a new role, so it is created by POST; otherwise the selected Id is
        // updated by PUT.
        var sonuc = Secilen is null
            ? await _api.PostAsync<RolDto>("/api/yetki/roller", istek)
            : await _api.PutAsync<RolDto>($"/api/yetki/roller/{Secilen.Id}", istek);
        Mesgul = false;

        if (!sonuc.Ok)
        {
            Durum = sonuc.Hata;
            return;
        }

        Durum = "Rol kaydedildi.";
        // The list is reloaded from the server and the saved role is found again by the Id the
        // server returned.
        await YenileVeSecAsync(sonuc.Veri!.Id);
    }

    [RelayCommand]
    private async Task SilAsync()
    {
        if (Secilen is null) return;
        if (Secilen.SistemRolu)
        {
            Durum = "Sistem rolü silinemez.";
            return;
        }

        Mesgul = true;
        var sonuc = await _api.DeleteAsync($"/api/yetki/roller/{Secilen.Id}");
        Mesgul = false;

        if (!sonuc.Ok)
        {
            Durum = sonuc.Hata;
            return;
        }

        Durum = "Rol silindi.";
        // Passing null selects the first remaining role.
        await YenileVeSecAsync(null);
    }

    private async Task YenileVeSecAsync(Guid? secilecekId)
    {
        var roller = await _api.GetAsync<List<RolDto>>("/api/yetki/roller");
        // On failure, Liste keeps its old contents and the selection is unchanged.
        if (!roller.Ok)
        {
            Durum = roller.Hata;
            return;
        }

        // Reselecting runs OnSecilenChanged, which clears Durum; the save/delete message is kept.
        var durum = Durum;
        Liste.Clear();
        foreach (var r in roller.Veri!)
            Liste.Add(r);

        Secilen = secilecekId is null
            ? Liste.FirstOrDefault()
            : Liste.FirstOrDefault(r => r.Id == secilecekId);
        Durum = durum;
    }
}
