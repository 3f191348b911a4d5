/*
 * Covers the vendor-only platform page, which creates institutions and edits their licenses and
 * status. KurumAcAsync logs in as the seeded vendor admin and waits for the page's first load. It
 * then creates institution YENI, licensed for Crm and Kayit, with a known admin account. Each test
 * logs in as that admin or edits YENI, then checks what the server stored and what the next login
 * returns.
 */
using Avalonia.Headless.XUnit;
using ObsaRel.Desktop.Services;
using ObsaRel.Desktop.ViewModels;
using ObsaRel.Desktop.ViewModels.Ayar;
using Xunit;

namespace ObsaRel.Tests;

public class PlatformTestleri
{
    /// <summary>
    /// The admin account KurumAcAsync creates for YENI.
    /// </summary>
    private const string Eposta = "admin@yeni.local", Sifre = "Yeni.Kurum1";

    /// <summary>Satıcı yöneticisiyle sayfayı açar ve yalnız Crm ile Kayit lisanslı YENI kurumunu açar.</summary>
    private static async Task<PlatformViewModel> KurumAcAsync()
    {
        var (api, _) = await DenemeSunucusu.GirisAsync();
        var vm = new PlatformViewModel(api);
        // The list then holds only the vendor's own institution.
        await DenemeSunucusu.Bekle(() => !vm.Mesgul); // kurucudaki ilk yükleme
        Assert.True(Assert.Single(vm.Liste).SaticiMi);
        // The code is entered lowercase; the status and list report it as YENI.
        vm.YeniKod = "yeni"; vm.YeniAd = "Yeni Kurs"; vm.YeniAdminEposta = Eposta; vm.YeniAdminSifre = Sifre;
        // Only Crm and Kayit are ticked.
        foreach (var m in vm.YeniModuller) m.Secili = m.Ad is "Crm" or "Kayit";
        await vm.KurumOlusturCommand.ExecuteAsync(null);
        Assert.Equal("🎉 YENI kurumu açıldı; yönetici hesabı hazır.", vm.Durum);
        vm.Secilen = vm.Liste.Single(k => k.Kod == "YENI");
        return vm;
    }

    [AvaloniaFact]
    public async Task Acilan_kurumun_yoneticisi_girer_ve_platform_sayfasini_goremez()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var vm = await KurumAcAsync();
        Assert.Equal(["MERKEZ", "YENI"], vm.Liste.Select(k => k.Kod));
        Assert.Equal(["Crm", "Kayit"], vm.Secilen!.Moduller);
        // Creation leaves an audit entry.
        Assert.Contains(sunucu.Depo.Denetimler, d => d.Varlik == "Kurum" && d.Islem == "Ekle");

        var (api, oturum) = await DenemeSunucusu.GirisAsync("YENI", Eposta, Sifre);
        Assert.False(oturum.SaticiMi);
        Assert.Equal(["Crm", "Kayit"], oturum.Moduller);
        // The new admin receives Yetki.Yonet.
        Assert.Contains("Yetki.Yonet", oturum.Izinler);
        var kabuk = new ShellViewModel(api, new BildirimServisi(), new GuncellemeServisi(), oturum, () => { });
        // Without vendor status the Platform item is absent.
        Assert.DoesNotContain(kabuk.Menu.OfType<MenuOge>(), o => o.IzinOnEki == "Platform");

        // Aynı kod (küçük harfle de) ve kısa şifre sunucuda durur; hata sayfada görünür.
        vm.YeniKod = "Yeni"; vm.YeniAd = "Kopya"; vm.YeniAdminEposta = "b@yeni.local"; vm.YeniAdminSifre = "uzun.sifre";
        await vm.KurumOlusturCommand.ExecuteAsync(null);
        Assert.Equal("YENI kodu başka bir kurumda kullanılıyor.", vm.Durum);
        // kisa is under 8 characters.
        vm.YeniKod = "DIGER"; vm.YeniAdminSifre = "kisa";
        await vm.KurumOlusturCommand.ExecuteAsync(null);
        Assert.Equal("Yönetici şifresi en az 8 karakter olmalıdır.", vm.Durum);
        // Neither failed attempt added an institution.
        Assert.Equal(2, sunucu.Depo.Kurumlar.Count);

        // With the vendor's session the shell shows Platform.
        var (_, satici) = await DenemeSunucusu.GirisAsync();
        var saticiKabugu = new ShellViewModel(api, new BildirimServisi(), new GuncellemeServisi(), satici, () => { });
        Assert.Contains(saticiKabugu.Menu.OfType<MenuOge>(), o => o.IzinOnEki == "Platform");
    }

    [AvaloniaFact]
    public async Task Lisans_degisikligi_sonraki_giriste_gelir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var vm = await KurumAcAsync();
        Assert.Equal(["Crm", "Kayit"], vm.LisansSecimleri.Where(m => m.Secili).Select(m => m.Ad));

        // Licenses replaced by Ik alone.
        foreach (var m in vm.LisansSecimleri) m.Secili = m.Ad == "Ik";
        // Zero is refused; per the message, empty means unlimited.
        vm.KullaniciLimiti = "0";
        await vm.LisansKaydetCommand.ExecuteAsync(null);
        Assert.Equal("Kullanıcı limiti en az 1 olmalıdır (sınırsız için boş bırakın).", vm.Durum);

        vm.KullaniciLimiti = "1";
        await vm.LisansKaydetCommand.ExecuteAsync(null);
        Assert.Equal("Lisanslar güncellendi; kurum kullanıcıları yeni girişte görür.", vm.Durum);
        Assert.Equal("1", vm.KullaniciLimiti);
        Assert.Equal(1, sunucu.Depo.Kurumlar.Single(k => k.Kod == "YENI").KullaniciLimiti);

        var (_, oturum) = await DenemeSunucusu.GirisAsync("YENI", Eposta, Sifre);
        // The new license set shows at the next login.
        Assert.Equal(["Ik"], oturum.Moduller);
    }

    [AvaloniaFact]
    public async Task Pasif_kurum_giris_yapamaz_satici_kendini_kapatamaz()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var vm = await KurumAcAsync();
        vm.DuzAktif = false;
        // Generates a new webhook secret into the field; saving stores that same value.
        vm.SecretYenileCommand.Execute(null);
        var secret = vm.DuzWebhookSecret;
        await vm.KurumKaydetCommand.ExecuteAsync(null);
        Assert.Equal("Kurum bilgileri kaydedildi.", vm.Durum);
        Assert.False(vm.Secilen!.Aktif);
        Assert.Equal(secret, sunucu.Depo.Kurumlar.Single(k => k.Kod == "YENI").WebhookSecret);

        // A fresh client gets the passive-institution error instead of a response.
        var (yanit, hata) = await new ApiClient().GirisAsync("YENI", Eposta, Sifre);
        Assert.Null(yanit);
        Assert.Equal("Kurum hesabı pasif; giriş yapılamaz.", hata);

        vm.Secilen = vm.Liste.Single(k => k.SaticiMi);
        // The vendor's own institution cannot be made passive.
        vm.DuzAktif = false;
        await vm.KurumKaydetCommand.ExecuteAsync(null);
        Assert.Equal("Kendi kurumunuzu pasif yapamazsınız.", vm.Durum);
    }
}
