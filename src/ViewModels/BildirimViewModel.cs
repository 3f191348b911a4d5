/*
 * Drives the bell menu, where one observable list mixes server announcements (Kaynak "Duyuru")
 * with locally added update notices (Kaynak "Guncelleme"). The constructor hooks the list's change
 * event before starting the first load, so every add or remove recomputes the unread count and the
 * empty flag. Marking items read calls the server first and removes them locally only on success;
 * a failed call leaves the list unchanged.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaRel.Desktop.Services;
using ObsaRel.Shared.Duyurular;

namespace ObsaRel.Desktop.ViewModels;

/// <summary>Başlık çubuğundaki zil: kullanıcıya yönelik okunmamış duyurular ve güncelleme haberi.</summary>
public partial class BildirimViewModel : ObservableObject
{
    /// <summary>
    /// Path-data strings used as icons for the two kinds of entry.
    /// </summary>
    private const string DuyuruIkonu = "M12 22c1.1 0 2-.9 2-2h-4c0 1.1.9 2 2 2zm6-6V11c0-3.07-1.64-5.64-4.5-6.32V4c0-.83-.67-1.5-1.5-1.5S10.5 3.17 10.5 4v.68C7.63 5.36 6 7.92 6 11v5l-2 2v1h16v-1l-2-2z";
    private const string GuncellemeIkonu = "M12 4V1L8 5l4 4V6c3.31 0 6 2.69 6 6 0 1.01-.25 1.97-.7 2.8l1.46 1.46C19.54 15.03 20 13.57 20 12c0-4.42-3.58-8-8-8zm0 14c-3.31 0-6-2.69-6-6 0-1.01.25-1.97.7-2.8L5.24 7.74C4.46 8.97 4 10.43 4 12c0 4.42 3.58 8 8 8v3l4-4-4-4v3z";

    private readonly ApiClient _api;
    private readonly GuncellemeServisi _guncelleme;

    public ObservableCollection<BildirimGoster> Bildirimler { get; } = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(OkunmamisVar))]
    private int _okunmamisSayisi;

    public bool OkunmamisVar => OkunmamisSayisi > 0;
    public bool BosMu => Bildirimler.Count == 0;

    public BildirimViewModel(ApiClient api, GuncellemeServisi guncelleme)
    {
        _api = api;
        _guncelleme = guncelleme;
        Bildirimler.CollectionChanged += (_, _) =>
        {
            // Counts the entries whose Okundu is false, once per single add or remove, so a
            // refresh recounts for each item.
            OkunmamisSayisi = Bildirimler.Count(b => !b.Okundu);
            OnPropertyChanged(nameof(BosMu));
        };
        // Fire-and-forget: the constructor does not wait, and a non-Ok result leaves the list
        // empty.
        _ = YenileAsync();
    }

    [RelayCommand]
    private async Task YenileAsync()
    {
        var sonuc = await _api.GetAsync<List<DuyuruDto>>("/api/duyurular/");
        if (!sonuc.Ok) return;
        // Güncelleme haberi sunucudan gelmez; yenilemede korunur.
        foreach (var eski in Bildirimler.Where(b => b.Kaynak == "Duyuru").ToList()) Bildirimler.Remove(eski);
        // Only unread announcements are added, newest start date first, after any update notices
        // already present.
        foreach (var d in sonuc.Veri!.Where(d => !d.Okundu).OrderByDescending(d => d.Baslangic))
            Bildirimler.Add(new BildirimGoster("Duyuru", d.Baslik, d.Metin, TurRengi(d.Tur), DuyuruIkonu,
                d.Id.ToString(), false, true));
    }

    [RelayCommand]
    private async Task OkunduIsaretleAsync(BildirimGoster? oge)
    {
        if (oge is null || !oge.KapatilabilirMi) return;
        // For server entries Anahtar holds the announcement id, so it forms the request path.
        var sonuc = await _api.PostAsync<bool>($"/api/duyurular/{oge.Anahtar}/okundu", null);
        if (sonuc.Ok) Bildirimler.Remove(oge);
    }

    [RelayCommand]
    private async Task TumunuOkunduIsaretleAsync()
    {
        var sonuc = await _api.PostAsync<bool>("/api/duyurular/okundu", null);
        if (!sonuc.Ok) return;
        // Only closable entries are removed, which leaves update notices in place.
        foreach (var oge in Bildirimler.Where(b => b.KapatilabilirMi).ToList()) Bildirimler.Remove(oge);
    }

    [RelayCommand]
    private void YenidenBaslat() => _guncelleme.YenidenBaslatVeYukle();

    /// <summary>Sessizce inen sürüm hazır: okundu işaretlenemez, "Yeniden başlat" ile uygulanır.</summary>
    public void GuncellemeGeldi(string surum)
    {
        // A version that is already listed is ignored; a new notice goes to the top of the list.
        if (Bildirimler.Any(b => b.Kaynak == "Guncelleme" && b.Anahtar == surum)) return;
        Bildirimler.Insert(0, new BildirimGoster("Guncelleme", $"Yeni sürüm hazır ({surum})",
            "Kapatın ve yenisi aktif olsun: yeniden başlatınca güncelleme uygulanır.", "#1FA855", GuncellemeIkonu,
            surum, false, false));
    }

    /// <summary>
    /// Bilgi and any other value fall to the default colour.
    /// </summary>
    private static string TurRengi(DuyuruTuru tur) => tur switch
    {
        DuyuruTuru.Kritik => "#EF4444",
        DuyuruTuru.Uyari => "#D97706",
        _ => "#3B82F6"
    };
}
