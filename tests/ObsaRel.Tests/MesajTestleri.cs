/*
 * Checks direct messaging between two users of one institution over the live notification hub.
 * Each user logs in with its own API client and starts a BildirimServisi that reads that client's
 * token. Each then gets a MesajlarViewModel wired to both. Contacts, online state, unread counts
 * and read marks must update on both sides without a reload. Leaving the messages page or logging
 * out must stop incoming messages from being marked read.
 */
using Avalonia.Headless.XUnit;
using ObsaRel.Api;
using ObsaRel.Desktop.Services;
using ObsaRel.Desktop.ViewModels;
using ObsaRel.Desktop.ViewModels.Mesaj;
using ObsaRel.Shared.Dtos;
using Xunit;

namespace ObsaRel.Tests;

public class MesajTestleri
{
    /// <summary>Tohum yöneticisiyle aynı kurumda (aynı rolle) ikinci bir kullanıcı.</summary>
    private static void AyseEkle(DenemeSunucusu sunucu)
    {
        // Single assumes exactly one seeded user; the new user copies its institution and role, so
        // each appears in the other's contacts.
        var yonetici = sunucu.Depo.Kullanicilar.Single();
        lock (sunucu.Depo.Kilit)
            sunucu.Depo.Kullanicilar.Add(new Kullanici
            {
                KurumId = yonetici.KurumId, Eposta = "ayse@merkez.local", AdSoyad = "Ayşe Yılmaz",
                SifreOzeti = Sifre.Ozetle("Ayse.2026"), RolId = yonetici.RolId
            });
    }

    /// <summary>Giriş yapar ve hub'a bağlanır.</summary>
    private static async Task<(ApiClient Api, GirisYanit Oturum, BildirimServisi Hub)> BaglanAsync(string eposta, string sifre)
    {
        var (api, oturum) = await DenemeSunucusu.GirisAsync(eposta: eposta, sifre: sifre);
        var hub = new BildirimServisi();
        // The token is read through the delegate each time it is called, not copied here.
        await hub.BaslatAsync(api.SunucuAdresi, () => api.Oturum?.AccessToken);
        return (api, oturum, hub);
    }

    /// <summary>Tohum yöneticisi ve Ayşe; ikisi de hub'a bağlı.</summary>
    private static async Task<(MesajlarViewModel Yonetici, Guid YoneticiId, MesajlarViewModel Ayse, Guid AyseId, BildirimServisi AyseHub)>
        IkiKullaniciAsync(DenemeSunucusu sunucu)
    {
        AyseEkle(sunucu);
        var (yApi, y, yHub) = await BaglanAsync(DenemeSunucusu.Eposta, DenemeSunucusu.Sifre);
        var (aApi, a, aHub) = await BaglanAsync("ayse@merkez.local", "Ayse.2026");
        return (new MesajlarViewModel(yApi, yHub, y.KullaniciId), y.KullaniciId,
            new MesajlarViewModel(aApi, aHub, a.KullaniciId), a.KullaniciId, aHub);
    }

    [AvaloniaFact]
    public async Task Gonderilen_mesaj_iki_tarafta_da_aninda_gorunur_ve_okunmamis_sayilir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (yonetici, yoneticiId, ayse, ayseId, ayseHub) = await IkiKullaniciAsync(sunucu);

        // With no contact selected, sending is refused.
        await yonetici.GonderCommand.ExecuteAsync(null);
        Assert.Equal("Önce bir kişi seçin.", yonetici.Durum);

        // Online state arrives over the hub, hence the wait; a user never appears in their own
        // contact list.
        await DenemeSunucusu.Bekle(() => yonetici.Kisiler.Any(k => k.KullaniciId == ayseId && k.Cevrimici));
        Assert.DoesNotContain(yonetici.Kisiler, k => k.KullaniciId == yoneticiId);
        yonetici.SecilenKisi = yonetici.Kisiler.Single(k => k.KullaniciId == ayseId);
        Assert.True(yonetici.SohbetAcik);

        // A whitespace-only message is dropped; only the trimmed second one reaches the store, as
        // the single entry confirms.
        yonetici.YeniMesaj = "   ";
        await yonetici.GonderCommand.ExecuteAsync(null);
        yonetici.YeniMesaj = " Merhaba Ayşe ";
        await yonetici.GonderCommand.ExecuteAsync(null);

        var gonderilen = Assert.Single(yonetici.Mesajlar);
        Assert.True(gonderilen is { Icerik: "Merhaba Ayşe", BenGonderdim: true, Okundu: false });
        Assert.Equal("", yonetici.YeniMesaj);
        Assert.Single(sunucu.Depo.Mesajlar);
        // The recipient's unread count is pushed, so it is awaited.
        await DenemeSunucusu.Bekle(() => ayse.Kisiler.SingleOrDefault(k => k.KullaniciId == yoneticiId)?.OkunmamisSayisi == 1);

        // Ayşe'nin son bağlantısı kapanınca yöneticinin listesinde çevrimdışı görünür.
        await ayseHub.DurdurAsync();
        // Stopping the hub closes Ayşe's only connection.
        await DenemeSunucusu.Bekle(() => yonetici.Kisiler.Single(k => k.KullaniciId == ayseId) is { Cevrimici: false });
    }

    [AvaloniaFact]
    public async Task Alici_sohbeti_acinca_gonderende_okundu_olur()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (yonetici, yoneticiId, ayse, ayseId, _) = await IkiKullaniciAsync(sunucu);
        await DenemeSunucusu.Bekle(() => yonetici.Kisiler.Count == 1 && ayse.Kisiler.Count == 1);

        yonetici.SecilenKisi = yonetici.Kisiler[0];
        yonetici.YeniMesaj = "Toplantı 14:00'te";
        await yonetici.GonderCommand.ExecuteAsync(null);
        await DenemeSunucusu.Bekle(() => ayse.Kisiler[0].OkunmamisSayisi == 1);

        ayse.SecilenKisi = ayse.Kisiler[0];
        // Opening the conversation loads the message and clears the unread count.
        await DenemeSunucusu.Bekle(() => ayse.Mesajlar.Count == 1 && ayse.Kisiler[0].OkunmamisSayisi == 0);
        Assert.False(ayse.Mesajlar[0].BenGonderdim);
        // The read mark reaches the sender through the hub.
        await DenemeSunucusu.Bekle(() => yonetici.Mesajlar.Single().Okundu);

        // Sohbet açıkken gelen mesaj hemen okundu sayılır.
        ayse.YeniMesaj = "Tamam";
        await ayse.GonderCommand.ExecuteAsync(null);
        // The admin's conversation is still open, so Ayşe's reply is read at once and her copy
        // shows it.
        await DenemeSunucusu.Bekle(() => yonetici.Mesajlar.Count == 2 && ayse.Mesajlar.Single(m => m.Icerik == "Tamam").Okundu);
    }

    [AvaloniaFact]
    public async Task Mesajlar_sayfasi_ya_da_oturum_birakilinca_gelen_mesaj_okunmamis_kalir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        AyseEkle(sunucu);
        var (yApi, y, yHub) = await BaglanAsync(DenemeSunucusu.Eposta, DenemeSunucusu.Sifre);
        var yonetici = new MesajlarViewModel(yApi, yHub, y.KullaniciId);
        var (api, oturum, hub) = await BaglanAsync("ayse@merkez.local", "Ayse.2026");
        // Ayşe's page is reached through the shell menu so that navigation can leave it.
        var kabuk = new ShellViewModel(api, hub, new GuncellemeServisi(), oturum, () => { });
        var mesajOgesi = kabuk.Menu.OfType<MenuOge>().Single(o => o.IzinOnEki == "Mesajlar");
        kabuk.SeciliOge = mesajOgesi;
        // This page object is the one driven in every pass below.
        var ayse = (MesajlarViewModel)kabuk.AktifSayfa!;
        await DenemeSunucusu.Bekle(() => ayse.Kisiler.Count == 1 && yonetici.Kisiler.Count == 1);
        yonetici.SecilenKisi = yonetici.Kisiler[0];

        // Açık sohbet bırakılan sayfada, sonra çıkışta kapanır; gelen mesaj okunmamış sayılır.
        foreach (var birak in new Action[] { () => kabuk.SeciliOge = kabuk.Menu.OfType<MenuOge>().First(), () => kabuk.CikisCommand.Execute(null) })
        {
            kabuk.SeciliOge = mesajOgesi;
            ayse.SecilenKisi = ayse.Kisiler[0];
            // Each pass reopens the chat and waits until nothing is unread before leaving.
            await DenemeSunucusu.Bekle(() => ayse.Kisiler[0].OkunmamisSayisi == 0);
            birak();
            yonetici.YeniMesaj = "Gördün mü?";
            await yonetici.GonderCommand.ExecuteAsync(null);
            // After leaving, the new message stays unread for her and the sender sees it unread.
            await DenemeSunucusu.Bekle(() => ayse.Kisiler[0].OkunmamisSayisi == 1);
            Assert.False(yonetici.Mesajlar[^1].Okundu);
        }
    }
}
