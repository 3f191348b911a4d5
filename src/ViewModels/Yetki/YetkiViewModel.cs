using CommunityToolkit.Mvvm.ComponentModel;
using ObsaRel.Desktop.Services;

namespace ObsaRel.Desktop.ViewModels.Yetki;

/// <summary>
/// Yetki/RBAC modülü ekranı: roller, kullanıcı atamaları ve izin matrisi.
/// </summary>
public partial class YetkiViewModel : ObservableObject
{
    public RollerViewModel Roller { get; }
    public KullanicilarViewModel Kullanicilar { get; }

    public YetkiViewModel(ApiClient api)
    {
        Roller = new RollerViewModel(api);
        // Kullanicilar shares the same Liste instance, so role changes made here are visible to it
        // without copying.
        Kullanicilar = new KullanicilarViewModel(api, Roller.Liste);

        // Not awaited, so the constructor returns before loading finishes, and an exception from
        // loading is not observed here.
        YukleAsync();
    }

    /// <summary>Roller kataloğu önce yüklenir; kullanıcı listesi rollerden türetilir.</summary>
    private async Task YukleAsync()
    {
        // Roles must load first, because the user list is derived from them.
        await Roller.YukleAsync();
        await Kullanicilar.YukleAsync();
    }
}
