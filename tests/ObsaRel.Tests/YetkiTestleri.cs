/*
 * Tests the roles and users pages: per-permission scopes, a fixed system role, a user limit and
 * password rules. SayfaAsync builds both view models as the combined page does. The users page
 * gets the roles page's list, so a role saved by RolKaydetAsync can be picked by
 * KullaniciKaydetAsync. Results are checked through status text, freshly loaded pages, the store's
 * audit entries and new logins.
 */
using Avalonia.Headless.XUnit;
using ObsaRel.Desktop.Services;
using ObsaRel.Desktop.ViewModels;
using ObsaRel.Desktop.ViewModels.Yetki;
using ObsaRel.Shared.Dtos;
using ObsaRel.Shared.Yetki;
using Xunit;

namespace ObsaRel.Tests;

public class YetkiTestleri
{
    /// <summary>YetkiViewModel'in kurduğu gibi: kullanıcılar rol listesini paylaşır; ikisi de yüklenir.</summary>
    private static async Task<(RollerViewModel, KullanicilarViewModel)> SayfaAsync(ApiClient api)
    {
        // The users page shares roller.Liste, so roles load first and the list is filled when
        // users load.
        var roller = new RollerViewModel(api);
        var kullanicilar = new KullanicilarViewModel(api, roller.Liste);
        await roller.YukleAsync();
        await kullanicilar.YukleAsync();
        return (roller, kullanicilar);
    }

    /// <summary>
    /// Starts a blank role, sets each given permission key to Hepsi, saves, and fails the test
    /// unless the save succeeded; returns the selected saved role.
    /// </summary>
    private static async Task<RolDto> RolKaydetAsync(RollerViewModel vm, string ad, params string[] anahtarlar)
    {
        vm.YeniRolCommand.Execute(null);
        vm.Ad = ad;
        foreach (var satir in vm.Gruplar.SelectMany(g => g.Satirlar).Where(s => anahtarlar.Contains(s.Anahtar)))
            satir.Kapsam = IzinKapsami.Hepsi;
        await vm.KaydetCommand.ExecuteAsync(null);
        Assert.Equal("Rol kaydedildi.", vm.Durum);
        return vm.Secilen!;
    }

    private static async Task KullaniciKaydetAsync(KullanicilarViewModel vm, string eposta, string sifre, RolDto rol)
    {
        // No assertion here; callers read Durum because some calls are meant to fail.
        vm.YeniCommand.Execute(null);
        vm.Eposta = eposta; vm.AdSoyad = "Deneme Kişi"; vm.Sifre = sifre;
        // The role must already be in the shared list, or Single throws.
        vm.SecilenRol = vm.Roller.Single(r => r.Id == rol.Id);
        await vm.KaydetCommand.ExecuteAsync(null);
    }

    [AvaloniaFact]
    public async Task Rol_matrisiyle_kaydedilir_ve_yeniden_yuklenince_gelir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (api, _) = await DenemeSunucusu.GirisAsync();
        var (vm, _) = await SayfaAsync(api);
        // Report permissions such as Raporlar.Gelir are part of the matrix.
        Assert.Contains(vm.Gruplar, g => g.Satirlar.Any(s => s.Anahtar == "Raporlar.Gelir"));

        var rol = await RolKaydetAsync(vm, "Danışman", "Basvurular.Goruntule", "Basvurular.Ata");
        // A second save of the same role narrows Ata to Kendi and adds a description.
        vm.Gruplar.SelectMany(g => g.Satirlar).Single(s => s.Anahtar == "Basvurular.Ata").Kapsam = IzinKapsami.Kendi;
        vm.Aciklama = "Ön büro";
        await vm.KaydetCommand.ExecuteAsync(null);

        // Fresh view models reload from the server, showing both saves persisted.
        var (yeni, _) = await SayfaAsync(api);
        yeni.Secilen = yeni.Liste.Single(r => r.Id == rol.Id);
        Assert.Equal("Ön büro", yeni.Aciklama);
        var isaretli = yeni.Gruplar.SelectMany(g => g.Satirlar).Where(s => s.Kapsam != IzinKapsami.Yok)
            .ToDictionary(s => s.Anahtar, s => s.Kapsam);
        Assert.Equal(new Dictionary<string, IzinKapsami>
            { ["Basvurular.Goruntule"] = IzinKapsami.Hepsi, ["Basvurular.Ata"] = IzinKapsami.Kendi }, isaretli);
        // Each save logs one Rol and one RolIzin entry, so two saves give four.
        Assert.Equal(["Rol", "RolIzin", "Rol", "RolIzin"], sunucu.Depo.Denetimler.Select(d => d.Varlik));

        vm.YeniRolCommand.Execute(null);
        // A blank role without a name.
        await vm.KaydetCommand.ExecuteAsync(null);
        Assert.Equal("Rol adı gereklidir.", vm.Durum);

        vm.Secilen = vm.Liste.Single(r => r.Id == rol.Id);
        await vm.SilCommand.ExecuteAsync(null);
        Assert.Equal("Rol silindi.", vm.Durum);
        Assert.DoesNotContain(vm.Liste, r => r.Id == rol.Id);
    }

    [AvaloniaFact]
    public async Task Sistem_rolu_duzenlenemez_ve_silinemez()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (api, _) = await DenemeSunucusu.GirisAsync();
        var (vm, _) = await SayfaAsync(api);
        // The single system role is selected on load, read-only, with every permission at Hepsi.
        var sistem = vm.Liste.Single(r => r.SistemRolu);
        Assert.Same(sistem, vm.Secilen);
        Assert.False(vm.Duzenlenebilir);
        Assert.All(vm.Gruplar.SelectMany(g => g.Satirlar), s => Assert.Equal(IzinKapsami.Hepsi, s.Kapsam));

        await vm.KaydetCommand.ExecuteAsync(null);
        Assert.Equal("Sistem rolü düzenlenemez.", vm.Durum);
        await vm.SilCommand.ExecuteAsync(null);
        Assert.Equal("Sistem rolü silinemez.", vm.Durum);
    }

    [AvaloniaFact]
    public async Task Yeni_kullanici_rolunun_izinleriyle_girer_ve_yalniz_onlarin_menusunu_gorur()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (api, _) = await DenemeSunucusu.GirisAsync();
        var (roller, vm) = await SayfaAsync(api);
        // A role holding only Ik.Goruntule.
        var rol = await RolKaydetAsync(roller, "İK", "Ik.Goruntule");

        await KullaniciKaydetAsync(vm, "ik@merkez.local", "Guclu.Sifre1", rol);
        Assert.Equal("Kullanıcı oluşturuldu.", vm.Durum);
        Assert.Contains(vm.Liste, k => k.Eposta == "ik@merkez.local" && k.RolId == rol.Id && k.Aktif);
        // The same email in another case counts as a duplicate.
        await KullaniciKaydetAsync(vm, "IK@merkez.local", "Guclu.Sifre1", rol);
        Assert.Equal("Bu e-posta ile bir kullanıcı zaten var.", vm.Durum);

        var (ikApi, oturum) = await DenemeSunucusu.GirisAsync(eposta: "ik@merkez.local", sifre: "Guclu.Sifre1");
        // Login permissions are exactly the role's keys.
        Assert.Equal(["Ik.Goruntule"], oturum.Izinler);
        Assert.Equal("İK", oturum.Rol);
        var kabuk = new ShellViewModel(ikApi, new BildirimServisi(), new GuncellemeServisi(), oturum, () => { });
        // Only the Ik menu item is shown.
        Assert.Equal(["Ik"], kabuk.Menu.OfType<MenuOge>().Select(o => o.IzinOnEki));
        Assert.Contains(sunucu.Depo.Denetimler, d => d.Varlik == "Kullanici" && d.Islem == "Ekle");
    }

    [AvaloniaFact]
    public async Task Kullanici_limiti_ekleme_ve_yeniden_acmada_aktifleri_sayar()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        // The seeded admin counts toward this limit of 2, so one more user fills it.
        sunucu.Depo.Kurumlar.Single().KullaniciLimiti = 2;
        var (api, _) = await DenemeSunucusu.GirisAsync();
        var (roller, vm) = await SayfaAsync(api);
        var rol = await RolKaydetAsync(roller, "Satış", "Basvurular.Goruntule");

        await KullaniciKaydetAsync(vm, "bir@merkez.local", "Guclu.Sifre1", rol);
        // Refused: the admin plus bir are already two active users.
        await KullaniciKaydetAsync(vm, "iki@merkez.local", "Guclu.Sifre1", rol);
        Assert.Equal("Kullanıcı limitine ulaşıldı (2).", vm.Durum);

        vm.Secilen = vm.Liste.Single(k => k.Eposta == "bir@merkez.local");
        // Deactivating bir frees a slot.
        vm.Aktif = false;
        await vm.KaydetCommand.ExecuteAsync(null);
        Assert.Equal("Kullanıcı güncellendi.", vm.Durum);
        Assert.False(vm.Secilen!.Aktif);
        var (yanit, hata) = await new ApiClient().GirisAsync(DenemeSunucusu.Kurum, "bir@merkez.local", "Guclu.Sifre1");
        Assert.Null(yanit);
        Assert.Equal("Kullanıcı hesabı pasif.", hata);

        // Now the admin and iki are active; reactivating bir would make three, so it is refused
        // and bir stays inactive.
        await KullaniciKaydetAsync(vm, "iki@merkez.local", "Guclu.Sifre1", rol);
        Assert.Equal("Kullanıcı oluşturuldu.", vm.Durum);
        vm.Secilen = vm.Liste.Single(k => k.Eposta == "bir@merkez.local");
        vm.Aktif = true;
        await vm.KaydetCommand.ExecuteAsync(null);
        Assert.Equal("Kullanıcı limitine ulaşıldı (2).", vm.Durum);
        Assert.False(vm.Liste.Single(k => k.Eposta == "bir@merkez.local").Aktif);
    }

    [AvaloniaFact]
    public async Task Sifre_en_az_8_karakter_ve_sifirlanan_sifreyle_girilir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (api, _) = await DenemeSunucusu.GirisAsync();
        var (roller, vm) = await SayfaAsync(api);
        var rol = await RolKaydetAsync(roller, "Muhasebe", "Odemeler.Goruntule");

        // kisa has 4 characters; the form keeps its other fields, so only the password changes
        // before the retry.
        await KullaniciKaydetAsync(vm, "mu@merkez.local", "kisa", rol);
        Assert.Equal("Şifre en az 8 karakter olmalıdır.", vm.Durum);
        vm.Sifre = "Ilk.Sifre1";
        await vm.KaydetCommand.ExecuteAsync(null);
        Assert.Equal("Kullanıcı oluşturuldu.", vm.Durum);

        vm.Secilen = vm.Liste.Single(k => k.Eposta == "mu@merkez.local");
        // The reset applies the same 8-character rule; this first attempt fails it.
        await vm.SifreSifirlaCommand.ExecuteAsync(null);
        Assert.Equal("Şifre en az 8 karakter olmalıdır.", vm.Durum);
        vm.Sifre = "Yeni.Sifre2";
        await vm.SifreSifirlaCommand.ExecuteAsync(null);
        Assert.Equal("Şifre sıfırlandı.", vm.Durum);
        // A successful reset clears the field.
        Assert.Equal("", vm.Sifre);

        // The old password no longer logs in; the new one does.
        Assert.Null((await new ApiClient().GirisAsync(DenemeSunucusu.Kurum, "mu@merkez.local", "Ilk.Sifre1")).Item1);
        await DenemeSunucusu.GirisAsync(eposta: "mu@merkez.local", sifre: "Yeni.Sifre2");
    }
}
