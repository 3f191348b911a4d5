/*
 * Edits the training catalogue through a list and a form of text fields. Picking a row copies it
 * into the fields through OnSecilenChanged. Saving parses the fields, posts when nothing is
 * selected or puts to the selected id, then reloads the list and reselects the saved item.
 * Kurumlar is the caller's collection, so the institution picker tracks what its owner adds. Durum
 * shows status or server errors, and Mesgul marks a running save or delete.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaRel.Desktop.Services;
using ObsaRel.Shared.Dtos;

namespace ObsaRel.Desktop.ViewModels.Katalog;

/// <summary>Katalog > Eğitimler: liste + sağ taraf düzenleme formu; kurum seçicisi Kurumlar.Liste'dir.</summary>
public partial class EgitimlerViewModel : ObservableObject
{
    private readonly ApiClient _api;

    [ObservableProperty] private EgitimDto? _secilen;
    [ObservableProperty] private string _ad = "";
    [ObservableProperty] private KurumDto? _kurum;
    [ObservableProperty] private string _kategori = "";
    [ObservableProperty] private string _sureSaat = "";
    [ObservableProperty] private string _sureAy = "";
    [ObservableProperty] private bool _aktif = true;
    [ObservableProperty] private string _egitimUcreti = "";
    [ObservableProperty] private string _belgeUcreti = "";
    [ObservableProperty] private string? _durum;
    [ObservableProperty] private bool _mesgul;

    public ObservableCollection<EgitimDto> Liste { get; } = new();
    /// <summary>KurumlarViewModel.Liste ile aynı koleksiyon: kurum eklenince seçicide de görünür.</summary>
    public ObservableCollection<KurumDto> Kurumlar { get; }

    public EgitimlerViewModel(ApiClient api, ObservableCollection<KurumDto> kurumlar)
    {
        _api = api;
        Kurumlar = kurumlar;
    }

    public async Task YukleAsync()
    {
        var sonuc = await _api.GetAsync<List<EgitimDto>>("/api/katalog/egitimler");
        // On failure the old list stays and only the error is shown.
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        Liste.Clear();
        foreach (var e in sonuc.Veri!) Liste.Add(e);
    }

    [RelayCommand]
    private void Yeni()
    {
        Secilen = null;
        // Called by hand because setting Secilen to null when it is already null raises no change,
        // and the form would keep its old text.
        OnSecilenChanged(null);
        Durum = "Yeni eğitim: bilgileri doldurup kaydedin.";
    }

    [RelayCommand]
    private async Task KaydetAsync()
    {
        // Each field is trimmed and parsed with the current culture: SureSaat " 40 " becomes 40,
        // an empty box becomes null, and "40h" stops the save before any request.
        if (!Sayi<int>(SureSaat, int.TryParse, out var saat) || !Sayi<int>(SureAy, int.TryParse, out var ay)
            || !Sayi<decimal>(EgitimUcreti, decimal.TryParse, out var ucret) || !Sayi<decimal>(BelgeUcreti, decimal.TryParse, out var belge))
        {
            Durum = "Süre ve ücret alanlarına sayı girin.";
            return;
        }
        // With no institution picked, Guid.Empty is sent.
        var istek = new EgitimKaydetIstek(Ad, Kurum?.Id ?? Guid.Empty,
            string.IsNullOrWhiteSpace(Kategori) ? null : Kategori.Trim(), saat, ay, Aktif, ucret, belge);

        Mesgul = true;
        var sonuc = Secilen == null
            ? await _api.PostAsync<EgitimDto>("/api/katalog/egitimler", istek)
            : await _api.PutAsync<EgitimDto>($"/api/katalog/egitimler/{Secilen.Id}", istek);
        Mesgul = false;

        if (sonuc.Ok)
        {
            // Kaydedilen satır yeniden yüklenen listede seçili kalır; sonraki Kaydet onu günceller.
            await YukleAsync();
            // Reselecting refills the form from the server's data; Durum is set after this because
            // OnSecilenChanged clears it.
            Secilen = Liste.FirstOrDefault(e => e.Id == sonuc.Veri!.Id);
        }
        Durum = sonuc.Ok ? "Eğitim kaydedildi." : sonuc.Hata;
    }

    [RelayCommand]
    private async Task SilAsync()
    {
        if (Secilen == null) return;
        Mesgul = true;
        var sonuc = await _api.DeleteAsync($"/api/katalog/egitimler/{Secilen.Id}");
        Mesgul = false;
        // Clearing the selection empties the form first, so the message set next is not wiped.
        if (sonuc.Ok) { Secilen = null; await YukleAsync(); }
        Durum = sonuc.Ok ? "Eğitim silindi." : sonuc.Hata;
    }

    /// <summary>
    /// Matches the TryParse signature, so int.TryParse and decimal.TryParse can be passed as method
    /// groups.
    /// </summary>
    private delegate bool Ayristir<T>(string metin, out T deger);

    /// <summary>Boş alan null; sayı olmayan metin false.</summary>
    private static bool Sayi<T>(string metin, Ayristir<T> ayristir, out T? deger) where T : struct
    {
        deger = null;
        if (string.IsNullOrWhiteSpace(metin)) return true;
        if (!ayristir(metin.Trim(), out var d)) return false;
        deger = d;
        return true;
    }

    partial void OnSecilenChanged(EgitimDto? value)
    {
        Durum = null;
        Ad = value?.Ad ?? "";
        // Looks the institution up by id in the shared list, giving null if it is not loaded
        // there.
        Kurum = value == null ? null : Kurumlar.FirstOrDefault(k => k.Id == value.KurumId);
        Kategori = value?.Kategori ?? "";
        SureSaat = value?.SureSaat?.ToString() ?? "";
        SureAy = value?.SureAy?.ToString() ?? "";
        Aktif = value?.Aktif ?? true;
        // Fees show up to two decimals with no trailing zeros, using the current culture's
        // separator: 1500.50 gives 1500.5 and 1500 gives 1500.
        EgitimUcreti = value?.GuncelFiyat?.EgitimUcreti.ToString("0.##") ?? "";
        BelgeUcreti = value?.GuncelFiyat?.BelgeUcreti.ToString("0.##") ?? "";
    }
}
