/*
 * Exercises the applications screen end to end. This covers creation, live updates between two
 * logged-in programs, search, call outcomes, assignment, viewer presence, editing, conversion into
 * an enrolment and custom extra fields. Helpers build a BasvurularViewModel wired to a started
 * notification hub and wait for its first load. A second user with the same institution and role
 * can be added straight into the server store under its lock. Most assertions read both the view
 * model and the store, including audit records, so each test checks what was persisted as well as
 * what is shown.
 */
using System.Net;
using System.Net.Sockets;
using Avalonia.Headless.XUnit;
using ObsaRel.Api;
using ObsaRel.Desktop.Services;
using ObsaRel.Desktop.ViewModels.Crm;
using ObsaRel.Desktop.ViewModels.Kayit;
using ObsaRel.Shared.Crm;
using ObsaRel.Shared.OzelAlan;
using Xunit;

namespace ObsaRel.Tests;

public class CrmTestleri
{
    /// <summary>Canlı kanala bağlı bir program; başvuru ekranı ilk yüklemesini (boş havuzla) bitirmiş olur.</summary>
    private static async Task<(BasvurularViewModel Vm, BildirimServisi Hub)> ProgramAsync(string eposta = DenemeSunucusu.Eposta,
        string sifre = DenemeSunucusu.Sifre)
    {
        // The hub gets a callback rather than a fixed token, so every connect reads the client's
        // current session.
        var (api, oturum) = await DenemeSunucusu.GirisAsync(eposta: eposta, sifre: sifre);
        var hub = new BildirimServisi();
        await hub.BaslatAsync(api.SunucuAdresi, () => api.Oturum?.AccessToken);
        var vm = new BasvurularViewModel(api, hub, oturum.Izinler);
        // Three seeded reasons together with the empty-pool message mark the end of the first
        // load, so every test starts from a settled, empty list.
        await DenemeSunucusu.Bekle(() => vm.Nedenler.Count == 3 && vm.DurumMesaji == "Kayıt bulunamadı.");
        return (vm, hub);
    }

    private static async Task<BasvurularViewModel> IkinciProgramAsync(DenemeSunucusu sunucu)
    {
        // The new user copies the administrator's institution and role, so it sees the same
        // applications and has the same permissions.
        var yonetici = sunucu.Depo.Kullanicilar.Single();
        // The store belongs to the running server, so the addition is made under its Kilit lock.
        lock (sunucu.Depo.Kilit)
            sunucu.Depo.Kullanicilar.Add(new Kullanici
            {
                KurumId = yonetici.KurumId, Eposta = "ayse@merkez.local", AdSoyad = "Ayşe Yılmaz",
                SifreOzeti = Sifre.Ozetle("Ayse.2026"), RolId = yonetici.RolId
            });
        return (await ProgramAsync("ayse@merkez.local", "Ayse.2026")).Vm;
    }

    /// <summary>
    /// Fills the four new-application inputs in one tuple assignment and runs the create command.
    /// Optional fields default to empty strings.
    /// </summary>
    private static async Task EkleAsync(BasvurularViewModel vm, string telefon, string ad = "", string kaynak = "", string mesaj = "")
    {
        (vm.YeniTelefon, vm.YeniAd, vm.YeniKaynak, vm.YeniMesaj) = (telefon, ad, kaynak, mesaj);
        await vm.YeniBasvuruOlusturCommand.ExecuteAsync(null);
    }

    [AvaloniaFact]
    public async Task Telefonla_gelen_basvuru_en_ustte_ve_oteki_programda_canli_gorunur_aranir_ve_tekildir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (vm, _) = await ProgramAsync();
        var ayse = await IkinciProgramAsync(sunucu);

        // A phone made only of spaces is rejected before any request is sent.
        await EkleAsync(vm, "  ");
        Assert.Equal("Telefon gereklidir.", vm.DurumMesaji);
        await EkleAsync(vm, "0506 111 22 33", "Ali Veli", "Tabela", "Kurs ücreti ne kadar?");
        await EkleAsync(vm, "0532 000 00 00");
        Assert.Equal("Başvuru eklendi.", vm.DurumMesaji);
        Assert.Equal("", vm.YeniTelefon);
        // The second program learns of both additions over the live channel without reloading, and
        // its status shows the latest one.
        await DenemeSunucusu.Bekle(() => ayse.Liste.Count == 2 && vm.Liste.Count == 2);
        Assert.Equal("🔔 Yeni başvuru: 0532 000 00 00", ayse.DurumMesaji);
        // Newest first: the phone-only entry is on top. A named entry shows "name · phone", while
        // a nameless one shows only the phone.
        Assert.Equal(["0532 000 00 00", "Ali Veli · 0506 111 22 33"], vm.Liste.Select(s => s.AdSoyad));
        // The initial letter comes from the name and a new entry is labelled "Yeni". Source and
        // message are stored as Kaynak and Notlar.
        Assert.True(vm.Liste[1] is { DurumEtiket: "Yeni", BasHarf: "A", Dto: { Kaynak: "Tabela", Notlar: "Kurs ücreti ne kadar?" } });

        // The same number written with a country code and different spacing is still reported as a
        // duplicate, and the message names the existing applicant.
        await EkleAsync(vm, "+90 506 111 2233");
        Assert.Equal("Bu telefon zaten havuzda: Ali Veli.", vm.DurumMesaji);
        // Search matches part of the name regardless of case, and a phone prefix including its
        // spacing. Each term must return exactly one row.
        foreach (var (arama, bulunan) in new[] { ("veli", "Ali Veli · 0506 111 22 33"), ("0532 000", "0532 000 00 00") })
        {
            vm.Arama = arama;
            await vm.YenileCommand.ExecuteAsync(null);
            Assert.Equal(bulunan, Assert.Single(vm.Liste).AdSoyad);
        }
        // Two successful creations give two audit entries; the rejected and duplicate attempts add
        // none.
        Assert.Equal(2, sunucu.Depo.Denetimler.Count(d => d.Varlik == "Basvuru"));
    }

    [AvaloniaFact]
    public async Task Arama_sonucu_durumu_degistirir_vazgecti_neden_ister_ve_gecmiste_gorunur()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (vm, _) = await ProgramAsync();
        await EkleAsync(vm, "0506 111 22 33", "Ali Veli", mesaj: "Merhaba");
        vm.Secilen = vm.Liste.Single();
        await DenemeSunucusu.Bekle(() => vm.Mesajlar.Count == 1);

        // Choosing the "gave up" target shows the reason picker.
        vm.YeniDurum = BasvurularViewModel.DurumHedefleri.Single(h => h.Durum == BasvuruDurumu.Vazgecti);
        Assert.True(vm.NedenGorunur);
        await vm.AramayiKaydetCommand.ExecuteAsync(null);
        Assert.Equal("Vazgeçme nedeni seçin (kayıp analizi için zorunlu).", vm.DurumMesaji);
        // Saving without a reason is blocked and no call record reaches the store.
        Assert.Empty(sunucu.Depo.Basvurular.Single().Aramalar);

        vm.SecilenNeden = vm.Nedenler.Single(n => n.Deger == "Fiyat yüksek");
        vm.AramaNotu = "Fiyatı yüksek buldu";
        await vm.AramayiKaydetCommand.ExecuteAsync(null);
        Assert.Equal("Arama kaydedildi.", vm.DurumMesaji);
        // The call record carries the caller's display name, the reason and the note, and the
        // selected row's status label follows the outcome.
        Assert.True(vm.Aramalar.Single() is { Arayan: "Sistem Yöneticisi", VazgecmeNedeni: "Fiyat yüksek", Not: "Fiyatı yüksek buldu" });
        Assert.Equal("Vazgeçti", vm.Secilen!.DurumEtiket);

        // Gizlenen eski neden başka sonuçla saklanmaz; tarihsiz "Ulaşılamadı" ertesi gün aranır.
        vm.YeniDurum = BasvurularViewModel.DurumHedefleri.Single(h => h.Durum == BasvuruDurumu.UlasilamadiSonrakiGun);
        vm.SecilenNeden = vm.Nedenler[0];
        await vm.AramayiKaydetCommand.ExecuteAsync(null);
        // Calls are listed newest first, so index 0 is the record just saved.
        Assert.Equal(2, vm.Aramalar.Count);
        Assert.True(vm.Aramalar[0] is { VazgecmeNedeni: null, Durum: BasvuruDurumu.UlasilamadiSonrakiGun });
        // Compared with DateTime.Today, so the stored recall date has no time part.
        Assert.Equal(DateTime.Today.AddDays(1), vm.Secilen.Dto.TekrarAramaTarihi);

        // Süzgeç ve "Bugün" düğmesi listeyi kendiliğinden yeniler; yarın aranacak olan bugün listesinde yok.
        vm.SecilenFiltre = BasvurularViewModel.DurumFiltreleri.Single(f => f.Durum == BasvuruDurumu.Vazgecti);
        // The row now has the not-reached status, so the "gave up" filter finds nothing. Filter
        // index 0 shows it again.
        await DenemeSunucusu.Bekle(() => vm.DurumMesaji == "Kayıt bulunamadı.");
        vm.SecilenFiltre = BasvurularViewModel.DurumFiltreleri[0];
        await DenemeSunucusu.Bekle(() => vm.Liste.Count == 1);
        vm.SadeceAranacaklar = true;
        await DenemeSunucusu.Bekle(() => vm.Liste.Count == 0);
        // Two saved calls give two audit entries; the blocked attempt adds none.
        Assert.Equal(2, sunucu.Depo.Denetimler.Count(d => d.Varlik == "AramaKaydi"));
    }

    [AvaloniaFact]
    public async Task Acilan_basvuru_otekinde_gorusenle_gorunur_atanir_ve_baglanti_kopunca_birakilir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        // The second program starts first, so it is already listening when the application is
        // added.
        var ayse = await IkinciProgramAsync(sunucu);
        var (vm, hub) = await ProgramAsync();
        await EkleAsync(vm, "0506 111 22 33", "Ali Veli");
        await DenemeSunucusu.Bekle(() => ayse.Liste.Count == 1);

        // Selecting a row announces the viewer. The other program shows the viewer's name, while
        // the viewer's own row is not marked.
        vm.Secilen = vm.Liste[0];
        await DenemeSunucusu.Bekle(() => ayse.Liste[0].Gorusen == "Sistem Yöneticisi");
        Assert.Null(vm.Liste[0].Gorusen);

        vm.SecilenKullanici = vm.Kullanicilar.Single(k => k.AdSoyad == "Ayşe Yılmaz");
        // The assignment reaches the other program live as a new AtananId on its row.
        await vm.AtaCommand.ExecuteAsync(null);
        Assert.Equal("Atama güncellendi.", vm.DurumMesaji);
        await DenemeSunucusu.Bekle(() => ayse.Liste[0].Dto.AtananId == vm.SecilenKullanici.Id);

        // Stopping this hub stands for a lost connection. The other program's viewer marker is
        // then expected to clear.
        await hub.DurdurAsync();
        await DenemeSunucusu.Bekle(() => ayse.Liste[0].Gorusen is null);
    }

    [AvaloniaFact]
    public async Task Canli_kanal_ilk_baslangicta_sunucu_kapaliysa_sunucu_acilinca_baglanir()
    {
        // Port 0 gets a free port from the operating system. It is released at once, so nothing
        // listens there when the hub starts connecting.
        var dinleyici = new TcpListener(IPAddress.Loopback, 0);
        dinleyici.Start();
        var port = ((IPEndPoint)dinleyici.LocalEndpoint).Port;
        dinleyici.Stop();
        ApiClient? api = null;
        var hub = new BildirimServisi();
        // The counter is updated with Interlocked because the event handler may run on another
        // thread.
        var gelen = 0;
        hub.YeniBasvuru += _ => Interlocked.Increment(ref gelen);
        // The start task is kept, not awaited. api is still null here, but the callback reads it
        // on each call and so sees the client assigned after login.
        var baglanti = hub.BaslatAsync($"http://127.0.0.1:{port}", () => api?.Oturum?.AccessToken);

        await using var sunucu = await DenemeSunucusu.BaslatAsync($"--urls=http://127.0.0.1:{port}");
        (api, _) = await DenemeSunucusu.GirisAsync();
        // Awaiting the same start task, bounded by 15 seconds, shows it keeps trying until the
        // server appears instead of ending on the first failure.
        await baglanti.WaitAsync(TimeSpan.FromSeconds(15));
        // Creating through the raw API shows the event comes from the server, with no view model
        // involved.
        await api.PostAsync<BasvuruDto>("/api/crm/basvurular", new BasvuruOlusturIstek("0506 111 22 33", null, null, null));
        await DenemeSunucusu.Bekle(() => gelen == 1);
        await hub.DurdurAsync();
    }

    [AvaloniaFact]
    public async Task Kaydedilen_bilgi_yanit_gelmeden_secilen_satira_degil_kaydedilen_satira_yazilir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (vm, _) = await ProgramAsync();
        await EkleAsync(vm, "0506 111 22 33", "Ali Veli");
        await EkleAsync(vm, "0532 000 00 00", "Ece Ak");
        var (ali, ece) = (vm.Liste.Single(s => s.Dto.Ad == "Ali Veli"), vm.Liste.Single(s => s.Dto.Ad == "Ece Ak"));

        vm.Secilen = ali;
        vm.DuzenlenenAd = "Ali Veli Kaya";
        // The save starts but is not awaited, and the selection moves to the second row before the
        // reply arrives. The reply must update the row that was saved, leaving the second one
        // untouched.
        var kayit = vm.BilgileriKaydetCommand.ExecuteAsync(null);
        vm.Secilen = ece;
        await kayit;
        Assert.Equal(("Ali Veli Kaya", "Ece Ak"), (ali.Dto.Ad, ece.Dto.Ad));
    }

    [AvaloniaFact]
    public async Task Kayda_donusum_ogrenciyi_kaydi_pesinati_ve_taksitleri_acar_tc_ile_ogrenciyi_bulur()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var depo = sunucu.Depo;
        // The course gets a price valid since yesterday, so it is current at conversion time.
        lock (depo.Kilit)
            depo.Egitimler.Add(new Egitim
            {
                KurumId = depo.Kurumlar.Single().Id, Ad = "Muhasebe",
                Fiyatlar = [new EgitimFiyat { EgitimUcreti = 4500, GecerliBaslangic = DateTime.Now.AddDays(-1) }]
            });
        var (vm, _) = await ProgramAsync();
        await EkleAsync(vm, "0506 111 22 33", "Ali Veli");
        vm.Secilen = vm.Liste.Single();

        // Converting without a course is rejected.
        await vm.DonusturCommand.ExecuteAsync(null);
        Assert.Equal("Dönüşüm için eğitim seçin.", vm.DurumMesaji);
        vm.DonusumEgitim = vm.Egitimler.Single();
        // Choosing a course fills the fee with its current price.
        Assert.Equal("4500", vm.DonusumUcret);
        (vm.DonusumPesinat, vm.DonusumTaksit, vm.DonusumTcNo) = ("1500", "3", "11111111110");
        await vm.DonusturCommand.ExecuteAsync(null);
        Assert.Equal("🎉 Kayıt oluşturuldu; öğrenci kartı Öğrenciler ekranında.", vm.DurumMesaji);
        Assert.Equal("Kayıt Oldu", vm.Liste.Single().DurumEtiket);
        var kayit = depo.Kayitlar.Single();
        Assert.Equal([1000m, 1000m, 1000m], depo.Taksitler.Where(t => t.KayitId == kayit.Id).Select(t => t.Tutar));
        Assert.Equal(1500, depo.Odemeler.Single().Tutar);

        // Aynı başvuru ikinci kez dönüşmez; aynı TC'li başka başvuru var olan öğrenciye kaydolur.
        vm.Secilen = vm.Liste.Single();
        Assert.Equal("", vm.DonusumTcNo);
        await vm.DonusturCommand.ExecuteAsync(null);
        Assert.Equal("Bu başvuru zaten kayda dönüştürüldü.", vm.DurumMesaji);
        // A second application with the same ID number enrols the existing student instead of
        // creating one, giving two enrolments but one student.
        await EkleAsync(vm, "0533 999 88 77", "Ali Veli");
        vm.Secilen = vm.Liste[0];
        (vm.DonusumUcret, vm.DonusumPesinat, vm.DonusumTaksit, vm.DonusumTcNo) = ("2000", "0", "2", "11111111110");
        await vm.DonusturCommand.ExecuteAsync(null);
        Assert.Equal(2, depo.Kayitlar.Count);

        var (api, oturum) = await DenemeSunucusu.GirisAsync();
        var ogrenciler = new OgrencilerViewModel(api, oturum.Izinler);
        // The students screen lists one student, with the phone from the first application.
        await DenemeSunucusu.Bekle(() => ogrenciler.Liste.Count == 1);
        Assert.True(ogrenciler.Liste[0] is { AdSoyad: "Ali Veli", TcNo: "11111111110", Telefon: "0506 111 22 33" });
        // Instalments are audited once per conversion, not once each: 3 + 2 instalments give 2
        // entries. The second conversion's zero down payment records no payment.
        Assert.Equal([1, 2, 2, 1], new[] { "Ogrenci", "Kayit", "Taksit", "Odeme" }
            .Select(v => depo.Denetimler.Count(d => d.Varlik == v)));
    }

    [AvaloniaFact]
    public async Task Ek_bilgiler_zorunlu_alan_bosken_kaydedilmez_doldurulunca_kaydedilip_yeniden_yuklenir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var depo = sunucu.Depo;
        // Two application fields are defined: a required text field and an optional yes/no field
        // with Sira 1, so the text field comes first.
        lock (depo.Kilit)
            depo.OzelAlanTanimlari.AddRange(
            [
                new OzelAlanTanimi { KurumId = depo.Kurumlar.Single().Id, Varlik = "Basvuru", Ad = "Meslek", Tip = OzelAlanTipi.Metin, Zorunlu = true },
                new OzelAlanTanimi { KurumId = depo.Kurumlar.Single().Id, Varlik = "Basvuru", Ad = "Sınav istiyor", Tip = OzelAlanTipi.Mantik, Sira = 1 }
            ]);
        var (vm, _) = await ProgramAsync();
        await EkleAsync(vm, "0506 111 22 33", "Ali Veli");
        vm.Secilen = vm.Liste.Single();
        // Extra fields load after selection. EkBilgiVar and the count show both definitions
        // arrived in order.
        await DenemeSunucusu.Bekle(() => vm.EkBilgiVar && vm.EkBilgiler.Count == 2);
        Assert.True(vm.EkBilgiler[0].MetinMi && vm.EkBilgiler[1].MantikMi);

        // Saving with the required field empty names the missing field and writes nothing to the
        // store.
        await vm.EkBilgiKaydetCommand.ExecuteAsync(null);
        Assert.Equal("Zorunlu alanlar boş: Meslek", vm.DurumMesaji);
        Assert.Empty(depo.OzelAlanDegerleri);
        // The text value is expected to come back trimmed after the reload.
        vm.EkBilgiler[0].MetinDeger = " Muhasebeci ";
        vm.EkBilgiler[1].MantikDeger = true;
        await vm.EkBilgiKaydetCommand.ExecuteAsync(null);
        Assert.Equal("Ek bilgiler kaydedildi.", vm.DurumMesaji);

        // Clearing and reselecting forces a reload, so the values shown come from storage.
        vm.Secilen = null;
        vm.Secilen = vm.Liste.Single();
        await DenemeSunucusu.Bekle(() => vm.EkBilgiler.Count == 2);
        Assert.True(vm.EkBilgiler[0].MetinDeger == "Muhasebeci" && vm.EkBilgiler[1].MantikDeger);
    }
}
