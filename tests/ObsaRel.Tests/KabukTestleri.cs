/*
 * Checks the main shell's menu and the notification bell. The shell is built with a real client,
 * fresh services and a no-op callback. Its menu is compared across copies of the login response
 * that change only permissions or licensed modules. The bell is loaded from announcements posted
 * through the API.
 */
using Avalonia.Headless.XUnit;
using ObsaRel.Desktop.Services;
using ObsaRel.Desktop.ViewModels;
using ObsaRel.Shared.Duyurular;
using Xunit;

namespace ObsaRel.Tests;

public class KabukTestleri
{
    private static ShellViewModel Kabuk(ApiClient api, ObsaRel.Shared.Dtos.GirisYanit oturum) =>
        new(api, new BildirimServisi(), new GuncellemeServisi(), oturum, () => { });

    [AvaloniaFact]
    public async Task Menu_izin_on_eki_ve_lisansli_modulle_suzulur()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (api, oturum) = await DenemeSunucusu.GirisAsync();

        var tam = Kabuk(api, oturum);
        var ik = Assert.Single(tam.Menu.OfType<MenuOge>(), o => o.IzinOnEki == "Ik");
        // The first menu item is selected at start.
        Assert.Equal(tam.Menu.OfType<MenuOge>().First(), tam.SeciliOge);
        tam.SecCommand.Execute(ik);
        Assert.Equal(ik, tam.SeciliOge);

        // with copies the login record, so the same session is tried with a single permission.
        var izinsiz = Kabuk(api, oturum with { Izinler = ["Basvurular.Goruntule"] });
        Assert.DoesNotContain(izinsiz.Menu.OfType<MenuOge>(), o => o.IzinOnEki == "Ik");

        // An item for module "Ik" appears only when that module is in Moduller.
        var lisanssiz = Kabuk(api, oturum with { Moduller = ["Crm"] });
        Assert.DoesNotContain(lisanssiz.Menu.OfType<MenuOge>(), o => o.Modul == "Ik");
        var lisansli = Kabuk(api, oturum with { Moduller = ["Ik"] });
        Assert.Contains(lisansli.Menu.OfType<MenuOge>(), o => o.Modul == "Ik");
    }

    [AvaloniaFact]
    public async Task Zil_kullanicinin_rolune_olan_duyurulari_gosterir_ve_okundu_saklanir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (api, _) = await DenemeSunucusu.GirisAsync();
        var rolId = sunucu.Depo.Kullanicilar.Single().RolId;
        // Three announcements go out: one for everyone (null target), one for this user's role and
        // one for a random role. Only the first two should reach the bell.
        foreach (var (baslik, hedef) in new[] { ("Herkese", (Guid?)null), ("Role", rolId), ("Başka role", Guid.NewGuid()) })
            Assert.True((await api.PostAsync<object>("/api/duyurular/yonetim/",
                new DuyuruKaydetIstek(baslik, "metin", DuyuruTuru.Bilgi, DateTime.Now.AddMinutes(-1), null, true, hedef))).Ok);

        var zil = new BildirimViewModel(api, new GuncellemeServisi());
        await zil.YenileCommand.ExecuteAsync(null);
        Assert.Equal(2, zil.OkunmamisSayisi);
        Assert.DoesNotContain(zil.Bildirimler, b => b.Baslik == "Başka role");

        // Marking one read lowers the unread count from 2 to 1.
        await zil.OkunduIsaretleCommand.ExecuteAsync(zil.Bildirimler.First());
        Assert.Equal(1, zil.OkunmamisSayisi);
        await zil.TumunuOkunduIsaretleCommand.ExecuteAsync(null);
        Assert.False(zil.OkunmamisVar);

        // A separate login and bell show nothing, so the read marks were kept on the server, not
        // in the first view model.
        var (api2, _) = await DenemeSunucusu.GirisAsync();
        var yeniZil = new BildirimViewModel(api2, new GuncellemeServisi());
        await yeniZil.YenileCommand.ExecuteAsync(null);
        Assert.True(yeniZil.BosMu);
    }
}
