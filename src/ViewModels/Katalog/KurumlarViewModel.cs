/*
 * Two list-plus-form editors, one for institutions and one for branches, that talk to the catalog
 * API. Selecting a row in Secilen copies its values into the form fields through OnSecilenChanged.
 * Saving sends POST when nothing is selected and PUT for the selected Id. After a successful save
 * or delete, the list is reloaded from the server. Mesgul is true while a save or delete request
 * is running, and Durum shows the last status or error text.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaRel.Desktop.Services;
using ObsaRel.Shared.Dtos;

namespace ObsaRel.Desktop.ViewModels.Katalog;

/// <summary>Katalog > Kurumlar: liste + sağ taraf düzenleme formu (yeni / düzenle / sil).</summary>
public partial class KurumlarViewModel : ObservableObject
{
    private readonly ApiClient _api;

    /// <summary>
    /// A null value means the form is creating a new record rather than editing one.
    /// </summary>
    [ObservableProperty] private KurumDto? _secilen;
    [ObservableProperty] private string _ad = "";
    [ObservableProperty] private string _birim = "";
    [ObservableProperty] private string _telefon = "";
    [ObservableProperty] private string _eposta = "";
    [ObservableProperty] private string _notlar = "";
    [ObservableProperty] private string? _durum;
    [ObservableProperty] private bool _mesgul;

    public ObservableCollection<KurumDto> Liste { get; } = new();

    public KurumlarViewModel(ApiClient api) { _api = api; }

    public async Task YukleAsync()
    {
        var sonuc = await _api.GetAsync<List<KurumDto>>("/api/katalog/kurumlar");
        // On failure the current list is kept and only the error text is shown.
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        Liste.Clear();
        foreach (var k in sonuc.Veri!) Liste.Add(k);
    }

    [RelayCommand]
    private void Yeni()
    {
        Secilen = null;
        // If Secilen was already null, the setter raises no change and the hook would not run, so
        // this call clears the form anyway.
        OnSecilenChanged(null);
        Durum = "Yeni kurum: bilgileri doldurup kaydedin.";
    }

    [RelayCommand]
    private async Task KaydetAsync()
    {
        // Ad is sent as typed, and the optional fields go through Bos, so "  " becomes null and "
        // 555 " becomes "555".
        var istek = new KurumKaydetIstek(Ad, Bos(Birim), Bos(Telefon), Bos(Eposta), Bos(Notlar));

        Mesgul = true;
        var sonuc = Secilen == null
            ? await _api.PostAsync<KurumDto>("/api/katalog/kurumlar", istek)
            : await _api.PutAsync<KurumDto>($"/api/katalog/kurumlar/{Secilen.Id}", istek);
        Mesgul = false;

        // Durum is set after the reload, so the final text reports the save result.
        if (sonuc.Ok) await YukleAsync();
        Durum = sonuc.Ok ? "Kurum kaydedildi." : sonuc.Hata;
    }

    [RelayCommand]
    private async Task SilAsync()
    {
        // Delete does nothing while no row is selected.
        if (Secilen == null) return;

        Mesgul = true;
        var sonuc = await _api.DeleteAsync($"/api/katalog/kurumlar/{Secilen.Id}");
        Mesgul = false;

        if (sonuc.Ok)
        {
            // Clearing the selection also clears the form through OnSecilenChanged, before the
            // reload runs.
            Secilen = null;
            await YukleAsync();
        }
        Durum = sonuc.Ok ? "Kurum silindi." : sonuc.Hata;
    }

    /// <summary>
    /// Null, empty or whitespace-only input becomes null, and anything else is trimmed.
    /// </summary>
    private static string? Bos(string? deger) => string.IsNullOrWhiteSpace(deger) ? null : deger.Trim();

    /// <summary>
    /// This runs when Secilen changes to a different value. It clears the status and loads the
    /// form, and a null selection or null DTO fields become empty strings.
    /// </summary>
    partial void OnSecilenChanged(KurumDto? value)
    {
        Durum = null;
        Ad = value?.Ad ?? "";
        Birim = value?.Birim ?? "";
        Telefon = value?.Telefon ?? "";
        Eposta = value?.Eposta ?? "";
        Notlar = value?.Notlar ?? "";
    }
}

/// <summary>Şubeler alt sekmesi: liste + düzenle + sil + ekle.
/// Ayarlar.KurumOzellestir izni olan kullanıcı şubeleri buradan düzenler.</summary>
public partial class SubelerViewModel : ObservableObject
{
    /// <summary>
    /// Follows the same select, save and delete flow as KurumlarViewModel, but for branches.
    /// </summary>
    private readonly ApiClient _api;

    [ObservableProperty] private SubeDto? _secilen;
    [ObservableProperty] private string _ad = "";
    [ObservableProperty] private string _adres = "";
    [ObservableProperty] private string _telefon = "";
    [ObservableProperty] private string? _durum;
    [ObservableProperty] private bool _mesgul;

    public ObservableCollection<SubeDto> Liste { get; } = new();

    public SubelerViewModel(ApiClient api) { _api = api; }

    public async Task YukleAsync()
    {
        var sonuc = await _api.GetAsync<List<SubeDto>>("/api/katalog/subeler");
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        Liste.Clear();
        foreach (var s in sonuc.Veri!) Liste.Add(s);
    }

    [RelayCommand] private void Yeni()
    {
        Secilen = null;
        // The hook is called directly here for the same reason as in KurumlarViewModel.Yeni.
        OnSecilenChanged(null);
        Durum = "Yeni şube: bilgileri doldurup kaydedin.";
    }

    [RelayCommand]
    private async Task KaydetAsync()
    {
        // Address and phone are trimmed inline with the same rule as Bos, and Ad is sent
        // unchanged.
        var istek = new SubeKaydetIstek(Ad, string.IsNullOrWhiteSpace(Adres) ? null : Adres.Trim(),
            string.IsNullOrWhiteSpace(Telefon) ? null : Telefon.Trim());
        Mesgul = true;
        var sonuc = Secilen == null
            ? await _api.PostAsync<SubeDto>("/api/katalog/subeler", istek)
            : await _api.PutAsync<SubeDto>($"/api/katalog/subeler/{Secilen.Id}", istek);
        Mesgul = false;
        if (sonuc.Ok) await YukleAsync();
        Durum = sonuc.Ok ? "Şube kaydedildi." : sonuc.Hata;
    }

    [RelayCommand]
    private async Task SilAsync()
    {
        if (Secilen == null) return;
        Mesgul = true;
        var sonuc = await _api.DeleteAsync($"/api/katalog/subeler/{Secilen.Id}");
        Mesgul = false;
        // Clearing the selection empties the form before the list reloads.
        if (sonuc.Ok) { Secilen = null; await YukleAsync(); }
        Durum = sonuc.Ok ? "Şube silindi." : sonuc.Hata;
    }

    partial void OnSecilenChanged(SubeDto? value)
    {
        Durum = null;
        Ad = value?.Ad ?? "";
        Adres = value?.Adres ?? "";
        Telefon = value?.Telefon ?? "";
    }
}
