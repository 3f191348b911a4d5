/*
 * Tests the login view model and the ApiClient's token handling against a fresh server. Successful
 * logins reach the view model's callback and are collected in a list, so an empty list means no
 * login happened. Other tests call the client directly to check that an expired access token is
 * refreshed and an unknown refresh token is rejected.
 */
using ObsaRel.Desktop.Services;
using ObsaRel.Desktop.ViewModels;
using ObsaRel.Shared.Duyurular;
using ObsaRel.Shared.Dtos;
using Xunit;

namespace ObsaRel.Tests;

public class GirisTestleri
{
    private static LoginViewModel Giris(List<GirisYanit> girisler) =>
        new(new ApiClient(), (yanit, _) => girisler.Add(yanit));

    [Fact]
    public async Task Tohum_yoneticisi_girer_ve_tum_izinleri_alir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var girisler = new List<GirisYanit>();
        var vm = Giris(girisler);
        // The institution code is given in lower case and still accepted.
        vm.KurumKodu = "merkez"; vm.Eposta = DenemeSunucusu.Eposta; vm.Sifre = DenemeSunucusu.Sifre;

        await vm.GirisCommand.ExecuteAsync(null);

        Assert.Null(vm.Hata);
        var yanit = Assert.Single(girisler);
        Assert.Equal("Sistem Yöneticisi", yanit.AdSoyad);
        Assert.Contains("Duyurular.Yonet", yanit.Izinler);
    }

    [Fact]
    public async Task Yanlis_sifre_ve_bos_alanlar_hata_gosterir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var girisler = new List<GirisYanit>();
        var vm = Giris(girisler);

        // With every field empty, the view model reports them as required.
        await vm.GirisCommand.ExecuteAsync(null);
        Assert.Equal("Kurum kodu, e-posta ve şifre gereklidir.", vm.Hata);

        vm.KurumKodu = DenemeSunucusu.Kurum; vm.Eposta = DenemeSunucusu.Eposta; vm.Sifre = "yanlis-sifre";
        await vm.GirisCommand.ExecuteAsync(null);
        Assert.Equal("Kurum kodu, e-posta veya şifre hatalı.", vm.Hata);
        Assert.Empty(girisler);
        // After a failed attempt the busy flag is reset.
        Assert.False(vm.Mesgul);
    }

    [Fact]
    public async Task Suresi_dolan_erisim_belirteci_yenilenip_istek_tekrarlanir()
    {
        // Access tokens last one second here, so after 1.5 seconds the next request carries an
        // expired token.
        await using var sunucu = await DenemeSunucusu.BaslatAsync("--Token:ErisimSuresiSaniye=1");
        var (api, oturum) = await DenemeSunucusu.GirisAsync();
        var yenilenen = 0;
        api.OturumYenilendi += _ => yenilenen++;

        await Task.Delay(1500);
        var sonuc = await api.GetAsync<List<DuyuruDto>>("/api/duyurular/");

        Assert.True(sonuc.Ok, sonuc.Hata);
        // Exactly one refresh takes place, the retried request succeeds, and the client now holds
        // a different access token.
        Assert.Equal(1, yenilenen);
        Assert.NotEqual(oturum.AccessToken, api.Oturum!.AccessToken);
    }

    [Fact]
    public async Task Gecersiz_yenileme_belirteci_reddedilir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (yanit, hata) = await new ApiClient().YenileAsync(DenemeSunucusu.Kurum, "uydurma");
        Assert.Null(yanit);
        Assert.Equal("Oturum süresi doldu; yeniden giriş yapın.", hata);
    }
}
