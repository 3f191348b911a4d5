using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaRel.Shared.Crm;

namespace ObsaRel.Desktop.ViewModels.Crm;

/// <summary>
/// Listenin satırı: görünüm modeli sunucudan gelen Dto'yu değiştirir, satır ve detay başlığı yenilenir.
/// Gorusen, kaydı şu an başka bir programda açmış kullanıcının adıdır (yoksa null).
/// </summary>
public partial class BasvuruSatiri(BasvuruDto dto) : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AdSoyad), nameof(BasHarf), nameof(DurumEtiket), nameof(DurumRenk))]
    private BasvuruDto _dto = dto;

    [ObservableProperty] private string? _gorusen;

    /// <summary>Adsız başvuru telefonuyla görünür.</summary>
    public string AdSoyad => Dto.Ad is { } ad ? $"{ad} · {Dto.Telefon}" : Dto.Telefon;
    public string BasHarf => Dto.Ad is { Length: > 0 } ad ? ad[..1].ToUpper(new CultureInfo("tr-TR")) : "#";
    public string DurumEtiket => BasvurularViewModel.DurumFiltreleri.First(f => f.Durum == Dto.Durum).Ad;

    // Raporlardaki huni renkleri.
    public string DurumRenk => Dto.Durum switch
    {
        BasvuruDurumu.Arandi => "#1D74D1",
        BasvuruDurumu.UlasilamadiSonrakiGun => "#8A6D3B",
        BasvuruDurumu.Ilgililiyor => "#D97706",
        BasvuruDurumu.KayitOldu => "#3B82F6",
        BasvuruDurumu.Vazgecti => "#E5484D",
        _ => "#1FA855"
    };
}
