/*
 * Fetches the active trainings from the server and fills Egitimler with those whose name,
 * institution or category contains the trimmed search text, ignoring case by Turkish rules.
 * YukleAsync and the generated AraCommand run the same path, so every search fetches the list
 * again instead of filtering a cached copy.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaRel.Desktop.Services;
using ObsaRel.Shared.Dtos;

namespace ObsaRel.Desktop.ViewModels.Katalog;

/// <summary>Katalog > Fiyat listesi: aktif eğitimlerin kartları; arama eğitim, kurum veya kategoride süzer.</summary>
public partial class FiyatListesiViewModel : ObservableObject
{
    /// <summary>
    /// Uses a Turkish culture comparison, so dotted and dotless i fold to their Turkish upper and
    /// lower forms when case is ignored.
    /// </summary>
    private static readonly CompareInfo Turkce = CultureInfo.GetCultureInfo("tr-TR").CompareInfo;
    private readonly ApiClient _api;

    [ObservableProperty] private string _aramaMetni = "";
    [ObservableProperty] private bool _yukleniyor;
    [ObservableProperty] private string? _durumMetni;

    public ObservableCollection<EgitimDto> Egitimler { get; } = new();

    public FiyatListesiViewModel(ApiClient api) { _api = api; }

    public Task YukleAsync() => AraAsync();

    /// <summary>Listeyi sunucudan yeniden alır (fiyat değişiklikleri görünsün) ve arama metniyle süzer.</summary>
    [RelayCommand]
    private async Task AraAsync()
    {
        Yukleniyor = true;
        var sonuc = await _api.GetAsync<List<EgitimDto>>("/api/katalog/egitimler?sadeceAktif=true");
        Yukleniyor = false;
        // The loading flag is already off here. On failure the previous cards stay, and the error
        // text replaces the status.
        if (!sonuc.Ok) { DurumMetni = sonuc.Hata; return; }

        var aranan = AramaMetni.Trim();
        Egitimler.Clear();
        // An empty search keeps every training, and a null field never counts as a match.
        foreach (var e in sonuc.Veri!.Where(e => aranan.Length == 0
                     || new[] { e.Ad, e.KurumAdi, e.Kategori }.Any(a => a != null && Turkce.IndexOf(a, aranan, CompareOptions.IgnoreCase) >= 0)))
            Egitimler.Add(e);
        DurumMetni = $"{Egitimler.Count} eğitim";
    }
}
