/*
 * Loads the finance tab from two API endpoints: debt installments and cash-register payments. Both
 * lists are copied into observable collections, and totals, counts and empty flags are worked out
 * for display. The constructor starts the refresh command, which the view can also run again. If
 * either request fails, only the error text changes and the earlier lists and totals stay as they
 * were.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaRel.Desktop.Services;
using ObsaRel.Shared.Kayit;

namespace ObsaRel.Desktop.ViewModels.Kayit
{
    /// <summary>
    /// Tahsilat (Finans) sekmesi. İki listeyi birleştirir:
    /// yaklaşan/geciken taksitler ve kasaya giren ödemeler
    /// (/api/odeme/borclar ve /api/odeme/kasa).
    /// </summary>
    public partial class TahsilatViewModel : ObservableObject
    {
        private readonly ApiClient _api;

        public ObservableCollection<BorcSatiriDto> Borclar { get; } = new();
        public ObservableCollection<KasaSatiriDto> Kasa { get; } = new();

        [ObservableProperty] private string? _durum;
        [ObservableProperty] private bool _mesgul;
        [ObservableProperty] private decimal _gecikenToplam;
        [ObservableProperty] private int _gecikenAdet;
        [ObservableProperty] private decimal _yaklasanToplam;
        [ObservableProperty] private int _yaklasanAdet;
        [ObservableProperty] private decimal _kasaToplam;
        [ObservableProperty] private int _kasaAdet;
        [ObservableProperty] private bool _borcYok;
        [ObservableProperty] private bool _kasaBos;

        public TahsilatViewModel(ApiClient api)
        {
            _api = api;
            // The task is discarded, so the constructor returns before any data arrives and the
            // view first shows empty collections.
            _ = YenileAsync();
        }

        [RelayCommand]
        private async Task YenileAsync()
        {
            Mesgul = true;
            var borclarSonuc = await _api.GetAsync<List<BorcSatiriDto>>("/api/odeme/borclar");
            // The two requests run one after the other, not in parallel, and Mesgul stays true for
            // both.
            var kasaSonuc    = await _api.GetAsync<List<KasaSatiriDto>>("/api/odeme/kasa");
            Mesgul = false;

            if (!borclarSonuc.Ok || !kasaSonuc.Ok)
            {
                // If both fail, the debt error is shown; if only the cash request fails, its
                // message is used.
                Durum = borclarSonuc.Hata ?? kasaSonuc.Hata;
                return;
            }
            Durum = null;

            Borclar.Clear();
            foreach (var b in borclarSonuc.Veri!) Borclar.Add(b);
            Kasa.Clear();
            foreach (var k in kasaSonuc.Veri!) Kasa.Add(k);

            // Gecikti puts each debt row into exactly one group. For example, a late row with
            // Kalan 100 and an upcoming row with Kalan 50 give GecikenToplam 100, YaklasanToplam
            // 50, and a count of 1 each.
            var geciken  = borclarSonuc.Veri!.Where(b => b.Gecikti).ToList();
            var yaklasan = borclarSonuc.Veri!.Where(b => !b.Gecikti).ToList();
            GecikenToplam  = geciken.Sum(b => b.Kalan);
            GecikenAdet    = geciken.Count;
            YaklasanToplam = yaklasan.Sum(b => b.Kalan);
            YaklasanAdet   = yaklasan.Count;
            KasaToplam     = kasaSonuc.Veri!.Sum(k => k.Tutar);
            KasaAdet       = kasaSonuc.Veri.Count;
            // These flags are set after the collections are refilled, so an empty server list
            // turns them true.
            BorcYok = Borclar.Count == 0;
            KasaBos = Kasa.Count == 0;
        }
    }
}
