/*
 * Covers the catalogue screens: institutions, courses with price history, branches and the
 * searchable price list. The first test uses the composite KatalogViewModel and its child view
 * models. The second builds the children separately, passing the institutions list into the
 * courses view model. Results are checked in the view models and in the server store, including
 * the audit entries each change writes. The last test checks that a view-only role gets no
 * management panes but can still read institutions through the API.
 */
using Avalonia.Headless.XUnit;
using ObsaRel.Api;
using ObsaRel.Desktop.ViewModels.Katalog;
using ObsaRel.Shared.Dtos;
using Xunit;

namespace ObsaRel.Tests;

public class KatalogTestleri
{
    [AvaloniaFact]
    public async Task Kurum_ve_egitimler_kaydedilir_fiyat_listesinde_aranir_ve_fiyat_guncellenir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (api, oturum) = await DenemeSunucusu.GirisAsync();
        var katalog = new KatalogViewModel(api, oturum.Izinler);
        // The administrator has every permission, so both panes are visible and the nullable child
        // view models are used with !.
        Assert.True(katalog.YonetimGorunur && katalog.SubelerGorunur);
        var kurumlar = katalog.Kurumlar!;
        var egitimler = katalog.Egitimler!;

        // A name made only of spaces is rejected.
        kurumlar.Ad = "  ";
        await kurumlar.KaydetCommand.ExecuteAsync(null);
        Assert.Equal("Kurum adı gereklidir.", kurumlar.Durum);
        kurumlar.Ad = "Halk Eğitim Merkezi";
        await kurumlar.KaydetCommand.ExecuteAsync(null);
        Assert.Equal("Kurum kaydedildi.", kurumlar.Durum);
        var kurum = Assert.Single(kurumlar.Liste);

        // Two courses are added: one with a course fee and a certificate fee, and one with both
        // empty, which saves with no current price.
        foreach (var (ad, kategori, ucret, belge) in new[] { ("İngilizce A1", "Dil", "4500", "250"), ("Muhasebe", "Ofis", "", "") })
        {
            // YeniCommand starts a fresh entry before each course is filled in.
            egitimler.YeniCommand.Execute(null);
            egitimler.Ad = ad; egitimler.Kurum = kurum; egitimler.Kategori = kategori;
            egitimler.SureSaat = "120"; egitimler.EgitimUcreti = ucret; egitimler.BelgeUcreti = belge;
            await egitimler.KaydetCommand.ExecuteAsync(null);
            Assert.Equal("Eğitim kaydedildi.", egitimler.Durum);
        }

        var fiyat = katalog.FiyatListesi;
        await fiyat.AraCommand.ExecuteAsync(null);
        Assert.Equal(2, fiyat.Egitimler.Count);
        Assert.Null(fiyat.Egitimler.Single(e => e.Ad == "Muhasebe").GuncelFiyat);
        // FiyatDto holds the course fee and the certificate fee as entered.
        Assert.Equal(new FiyatDto(4500, 250), fiyat.Egitimler.Single(e => e.Ad == "İngilizce A1").GuncelFiyat);
        // Search is expected to match without regard to case under Turkish letters and on category
        // too. "ingilizce" finds the course and "DİL" finds its category "Dil", each returning
        // only that course.
        foreach (var aranan in new[] { "ingilizce", "DİL" })
        {
            fiyat.AramaMetni = aranan;
            await fiyat.AraCommand.ExecuteAsync(null);
            Assert.Equal("İngilizce A1", Assert.Single(fiyat.Egitimler).Ad);
        }

        // Fiyat değişikliği geçmişe yeni satır ekler; fiyat listesi güncel fiyatı gösterir.
        egitimler.Secilen = egitimler.Liste.Single(e => e.Ad == "İngilizce A1");
        Assert.Equal("4500", egitimler.EgitimUcreti);
        egitimler.EgitimUcreti = "5000";
        await egitimler.KaydetCommand.ExecuteAsync(null);
        await fiyat.AraCommand.ExecuteAsync(null);
        // The price list shows the newest price, 5000.
        Assert.Equal(5000, Assert.Single(fiyat.Egitimler).GuncelFiyat!.EgitimUcreti);
        // Two price rows and two EgitimFiyat audits: one from creation and one from this change.
        // The course saved without a fee wrote none.
        Assert.Equal(2, sunucu.Depo.Egitimler.Single(e => e.Ad == "İngilizce A1").Fiyatlar.Count);
        Assert.Equal(2, sunucu.Depo.Denetimler.Count(d => d.Varlik == "EgitimFiyat"));
    }

    [AvaloniaFact]
    public async Task Kurum_egitimi_varken_silinmez_pasif_egitim_fiyat_listesinde_yok_silindi_mesaji_kalir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (api, _) = await DenemeSunucusu.GirisAsync();
        var kurumlar = new KurumlarViewModel(api);
        // The courses view model takes the institutions list to choose from.
        var egitimler = new EgitimlerViewModel(api, kurumlar.Liste);
        kurumlar.Ad = "Üniversite SEM";
        await kurumlar.KaydetCommand.ExecuteAsync(null);
        egitimler.Ad = "Pasif eğitim"; egitimler.Kurum = kurumlar.Liste[0]; egitimler.Aktif = false;
        // A non-numeric duration blocks the save; an empty one is accepted.
        egitimler.SureSaat = "on iki";
        await egitimler.KaydetCommand.ExecuteAsync(null);
        Assert.Equal("Süre ve ücret alanlarına sayı girin.", egitimler.Durum);
        egitimler.SureSaat = "";
        await egitimler.KaydetCommand.ExecuteAsync(null);

        var fiyat = new FiyatListesiViewModel(api);
        await fiyat.YukleAsync();
        // The inactive course is left out of the price list.
        Assert.Empty(fiyat.Egitimler);

        kurumlar.Secilen = kurumlar.Liste[0];
        await kurumlar.SilCommand.ExecuteAsync(null);
        // An institution with a course is refused deletion; once the course is deleted, the same
        // delete succeeds.
        Assert.Equal("Bu kuruma bağlı eğitimler var; önce onları silin.", kurumlar.Durum);
        await egitimler.SilCommand.ExecuteAsync(null);
        Assert.Equal("Eğitim silindi.", egitimler.Durum);
        kurumlar.Secilen = kurumlar.Liste[0];
        await kurumlar.SilCommand.ExecuteAsync(null);
        Assert.Equal("Kurum silindi.", kurumlar.Durum);
        Assert.Empty(kurumlar.Liste);

        var subeler = new SubelerViewModel(api);
        subeler.Ad = "Kadıköy";
        await subeler.KaydetCommand.ExecuteAsync(null);
        subeler.Secilen = Assert.Single(subeler.Liste);
        await subeler.SilCommand.ExecuteAsync(null);
        Assert.Equal("Şube silindi.", subeler.Durum);
        // The audit trail in order: the failed saves and the refused delete write nothing, so each
        // successful create and delete adds exactly one entry.
        Assert.Equal(["Kurum", "Egitim", "Egitim", "Kurum", "Sube", "Sube"],
            sunucu.Depo.Denetimler.Select(d => d.Varlik));
    }

    [AvaloniaFact]
    public async Task Duzenleme_izni_olmayan_katalogu_okur_ama_yazamaz()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var depo = sunucu.Depo;
        var yonetici = depo.Kullanicilar.Single();
        // The role holds only the catalogue view permission, with Kapsam 1.
        var rol = new Rol { KurumId = yonetici.KurumId, Ad = "Danışman", Izinler = [new RolIzni { Anahtar = "Katalog.Goruntule", Kapsam = 1 }] };
        depo.Roller.Add(rol);
        depo.Kullanicilar.Add(new Kullanici
            { KurumId = yonetici.KurumId, Eposta = "danisman@merkez.local", AdSoyad = "Danışman", RolId = rol.Id, SifreOzeti = Sifre.Ozetle("Danisman.1") });
        var (api, oturum) = await DenemeSunucusu.GirisAsync(eposta: "danisman@merkez.local", sifre: "Danisman.1");

        var katalog = new KatalogViewModel(api, oturum.Izinler);
        // Without edit permission neither pane is shown, yet reading institutions through the API
        // still succeeds.
        Assert.False(katalog.YonetimGorunur || katalog.SubelerGorunur);
        Assert.True((await api.GetAsync<List<KurumDto>>("/api/katalog/kurumlar")).Ok);
    }
}
