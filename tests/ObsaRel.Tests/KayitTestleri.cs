/*
 * Exercises the student card and collections screens against a running test server. Each test
 * seeds enrollments straight into the server's store, then opens a view model after a login and
 * drives its commands. It checks the status text and the lists the view model reloads afterwards.
 * KayitAc writes an enrollment through the same store method that conversion and import use.
 * KartiAcAsync waits for the student list and the first student's plan to arrive before any test
 * touches them. Every amount asserted below follows from the fee, down payment and installment
 * count passed to KayitAc.
 */
using Avalonia.Headless.XUnit;
using ObsaRel.Api;
using ObsaRel.Desktop.ViewModels.Kayit;
using ObsaRel.Shared.Crm;
using ObsaRel.Shared.Kayit;
using ObsaRel.Shared.OzelAlan;
using Xunit;

namespace ObsaRel.Tests;

public class KayitTestleri
{
    /// <summary>
    /// Evaluated once for the type; every expected receipt number below embeds this year.
    /// </summary>
    private static readonly int Yil = DateTime.Now.Year;

    /// <summary>Öğrenci ve kaydı, dönüşüm ve aktarımın da kullandığı depo yöntemiyle açar.</summary>
    private static Ogrenci KayitAc(DenemeSunucusu sunucu, string ad, decimal ucret, decimal pesinat, int taksit,
        DateTime ilkVade, Ogrenci? ogrenci = null)
    {
        // Assumes the store holds exactly one institution, since Single throws otherwise; the
        // enrollment gets a fresh Guid, a fixed program name, the value 24 and the first entry of
        // Oturumlar.
        var depo = sunucu.Depo;
        // A caller may pass an existing student to give it another enrollment; otherwise a new one
        // is built with a fixed phone number.
        ogrenci ??= new Ogrenci { AdSoyad = ad, Telefon = "0532 111 22 33" };
        depo.KayitAc(depo.Kurumlar.Single().Id, ogrenci, Guid.NewGuid(), "İş Güvenliği Uzmanlığı", 24,
            ucret, pesinat, taksit, ilkVade, depo.Oturumlar.First());
        return ogrenci;
    }

    /// <summary>
    /// Returns once the list has ogrenciSayisi students and the first of them shows taksitSayisi
    /// installments; the first entry is always selected, so tests seeding two students rely on list
    /// order.
    /// </summary>
    private static async Task<OgrencilerViewModel> KartiAcAsync(int ogrenciSayisi, int taksitSayisi)
    {
        var (api, oturum) = await DenemeSunucusu.GirisAsync();
        var vm = new OgrencilerViewModel(api, oturum.Izinler);
        // The list fills asynchronously after construction, so indexing Liste before this wait
        // could fail.
        await DenemeSunucusu.Bekle(() => vm.Liste.Count == ogrenciSayisi);
        vm.Secilen = vm.Liste[0];
        await DenemeSunucusu.Bekle(() => vm.Taksitler.Count == taksitSayisi);
        return vm;
    }

    /// <summary>
    /// Fee 4000 with 1000 down over 3 installments leaves 3000, which the paid amounts below show
    /// as 1000 per installment.
    /// </summary>
    [AvaloniaFact]
    public async Task Tahsilat_en_eski_taksitten_duser_ve_makbuz_numarasini_verir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        await DenemeSunucusu.GirisAsync();
        KayitAc(sunucu, "Deniz Kara", 4000, 1000, 3, DateTime.Today.AddMonths(1));
        var vm = await KartiAcAsync(1, 3);
        Assert.Equal(3000, vm.Secilen!.BakiyeBorc);

        // No amount entered yet, so the command stops at validation.
        await vm.TahsilatYapCommand.ExecuteAsync(null);
        Assert.Equal("Geçerli bir tutar girin.", vm.Durum);
        // One kuruş above the 3000 balance is refused; the comma is the decimal separator.
        vm.TahsilatTutar = "3000,01";
        await vm.TahsilatYapCommand.ExecuteAsync(null);
        Assert.Contains("kalan borcu", vm.Durum);

        vm.TahsilatTutar = "1500";
        await vm.TahsilatYapCommand.ExecuteAsync(null);
        // 1500 fills the oldest installment (1000) and puts 500 on the second, leaving 1500; the
        // receipt expected is the year's second number.
        Assert.Equal($"{1500m:N2} ₺ tahsil edildi. Makbuz no: MKB-{Yil}-0002", vm.Durum);
        // The plan reloads after the command returns, so the new paid amounts are awaited rather
        // than read at once.
        await DenemeSunucusu.Bekle(() => vm.Taksitler.Count == 3 && vm.Taksitler[1].OdenenTutar == 500);
        Assert.Equal([1000m, 500m, 0m], vm.Taksitler.Select(t => t.OdenenTutar));
        Assert.Equal(1500, vm.Secilen!.BakiyeBorc);
        Assert.Equal(1500, vm.SecilenKayit!.KalanTutar);
        // The newest payment is first in Odemeler and carries the receipt number in its
        // description.
        Assert.Contains($"Makbuz MKB-{Yil}-0002", vm.Odemeler[0].Aciklama);
    }

    [AvaloniaFact]
    public async Task Soz_sertifika_ve_belge_kaydedilip_yeniden_yuklenir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (api, _) = await DenemeSunucusu.GirisAsync();
        // Kayıt, programın yolu olan başvurudan dönüşümle açılır; eğitimin süresi 24 ay.
        var egitim = new Egitim { KurumId = sunucu.Depo.Kurumlar.Single().Id, Ad = "İş Güvenliği Uzmanlığı", SureAy = 24 };
        // Store collections are changed under its lock, as elsewhere in these tests.
        lock (sunucu.Depo.Kilit) sunucu.Depo.Egitimler.Add(egitim);
        var basvuru = (await api.PostAsync<BasvuruDto>("/api/crm/basvurular",
            new BasvuruOlusturIstek("0532 111 22 33", "Deniz Kara", null, null))).Veri!;
        // Conversion with fee 2000, no down payment and 2 installments from next month, hence one
        // student with two installments below.
        Assert.True((await api.PostAsync<object>("/api/kayit/donusum", new DonusumIstek(basvuru.Id, "Deniz Kara", null, null,
            egitim.Id, 2000, 0, 2, DateTime.Today.AddMonths(1)))).Ok);
        var vm = await KartiAcAsync(1, 2);

        // A promise needs a selected installment first.
        await vm.SozKaydetCommand.ExecuteAsync(null);
        Assert.Equal("Söz için listeden taksit seçin.", vm.Durum);
        vm.SecilenTaksit = vm.Taksitler[0];
        vm.SozTarihi = new DateTimeOffset(DateTime.Today.AddDays(3));
        await vm.SozKaydetCommand.ExecuteAsync(null);
        // Waits for the reloaded plan to carry the promise date on the first installment.
        await DenemeSunucusu.Bekle(() => vm.Taksitler.Count == 2 && vm.Taksitler[0].OdemeSozuTarihi == DateTime.Today.AddDays(3));

        // Index 2 of the static option list is the one the next assertion expects as Basildi.
        vm.SecilenSertifika = OgrencilerViewModel.SertifikaSecenekleri[2];
        await vm.SertifikaGuncelleCommand.ExecuteAsync(null);
        Assert.Equal(SertifikaDurumu.Basildi, vm.SecilenKayit!.SertifikaDurumu);

        await vm.BelgeKaydetCommand.ExecuteAsync(null);
        Assert.Equal("Belge numarası zorunludur.", vm.Durum);
        // Surrounding spaces are trimmed before saving, as the expected IGU-77 shows.
        vm.BelgeNo = " IGU-77 ";
        vm.BelgeVerilis = new DateTimeOffset(DateTime.Today);
        await vm.BelgeKaydetCommand.ExecuteAsync(null);
        // Geçerlilik boş: eğitimin süresinden (24 ay) hesaplanır.
        Assert.Equal($"Belge işlendi: IGU-77 — geçerlilik {DateTime.Today.AddMonths(24):dd.MM.yyyy}.", vm.Durum);
        Assert.Equal(("IGU-77", DateTime.Today.AddMonths(24)), (vm.SecilenKayit!.BelgeNo, vm.SecilenKayit.BelgeGecerlilikSonu));
    }

    [AvaloniaFact]
    public async Task Iptal_kurumun_kesinti_oranini_uygular_ve_plani_kapatir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        await DenemeSunucusu.GirisAsync();
        // A 20 percent deduction, used below when the Kesinti field is left empty.
        sunucu.Depo.Kurumlar.Single().IadeKesintiYuzde = 20;
        KayitAc(sunucu, "Deniz Kara", 3000, 1000, 2, DateTime.Today.AddMonths(1));
        var vm = await KartiAcAsync(1, 2);

        await vm.IptalEtCommand.ExecuteAsync(null);
        Assert.Equal("İptal gerekçesi zorunludur.", vm.Durum);
        vm.IptalGerekce = "Şehir değiştirdi";
        // Each pair makes one field unparsable and expects its own message; the reason set above
        // stays in place across passes.
        foreach (var (iade, kesinti, hata) in new[] { ("yüz", "", "Geçerli bir iade tutarı girin."), ("500", "yüz", "Geçerli bir kesinti girin.") })
        {
            (vm.IadeTutar, vm.Kesinti) = (iade, kesinti);
            await vm.IptalEtCommand.ExecuteAsync(null);
            Assert.Equal(hata, vm.Durum);
        }
        vm.Kesinti = "";
        vm.IadeTutar = "1500";
        await vm.IptalEtCommand.ExecuteAsync(null);
        // 1500 exceeds the 1000 actually paid (the down payment), so it is refused.
        Assert.Contains("ödenen tutarı", vm.Durum);

        vm.IadeTutar = "500";
        await vm.IptalEtCommand.ExecuteAsync(null);
        // With an empty deduction: 20% of 500 = 100, net refund 400.
        Assert.Equal($"Kayıt iptal edildi. Kesinti {100m:N2} ₺, net iade {400m:N2} ₺.", vm.Durum);
        // Payments then hold the down payment and the refund, two entries.
        await DenemeSunucusu.Bekle(() => vm.SecilenKayit is { IptalEdildi: true } && vm.Odemeler.Count == 2);
        // Cancelling drops the plan and records the refund as a negative payment, zeroing both the
        // enrollment's remainder and the student's balance.
        Assert.Empty(vm.Taksitler);
        Assert.Equal(-400, vm.Odemeler[0].Tutar);
        Assert.Equal((0m, 0m), (vm.SecilenKayit!.KalanTutar, vm.Secilen!.BakiyeBorc));
    }

    [AvaloniaFact]
    public async Task Birlestirme_cift_kartin_kayitlarini_tasir_ve_karti_kaldirir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        await DenemeSunucusu.GirisAsync();
        KayitAc(sunucu, "Ali Veli", 1000, 0, 1, DateTime.Today.AddMonths(1));
        // A near-duplicate name differing by a circumflex, 2000 over 2 installments.
        KayitAc(sunucu, "Ali Velî", 2000, 0, 2, DateTime.Today.AddMonths(1));
        // Liste[0] must show one installment, so the selected card is Ali Veli.
        var vm = await KartiAcAsync(2, 1);

        // First with no target, then with the selected card itself, both refused.
        await vm.BirlestirCommand.ExecuteAsync(null);
        Assert.Equal("Birleştirilecek öğrenciyi seçin.", vm.Durum);
        vm.Birlestirilecek = vm.Liste[0];
        await vm.BirlestirCommand.ExecuteAsync(null);
        Assert.Equal("Bir öğrenci kendisiyle birleştirilemez.", vm.Durum);

        // The other card.
        vm.Birlestirilecek = vm.Liste[1];
        await vm.BirlestirCommand.ExecuteAsync(null);
        Assert.Equal("Ali Velî bu karta birleştirildi; kayıtları taşındı.", vm.Durum);
        // The surviving card keeps its name and sums 1000 + 2000 = 3000 across both enrollments.
        Assert.Equal(("Ali Veli", 2, 3000m), (vm.Liste.Single().AdSoyad, vm.Secilen!.KayitSayisi, vm.Secilen.BakiyeBorc));
        Assert.Equal(2, vm.Kayitlar.Count);

        // Yenileme, ilk aktif kayda değil seçili ikinci kayda döner.
        var ikinci = vm.SecilenKayit = vm.Kayitlar[1];
        // This command is used only to force a card reload.
        await vm.SertifikaGuncelleCommand.ExecuteAsync(null);
        Assert.Equal(ikinci.Id, vm.SecilenKayit!.Id);
    }

    [AvaloniaFact]
    public async Task Ek_bilgide_zorunlu_alan_bos_kalirsa_kaydedilmez()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (api, _) = await DenemeSunucusu.GirisAsync();
        // A required text field Meslek and an optional number field, ordered 1 and 2.
        await api.PostAsync<OzelAlanTanimDto>("/api/ozel-alanlar/tanimlar/",
            new OzelAlanKaydetIstek("Ogrenci", "Meslek", OzelAlanTipi.Metin, true, 1, null));
        await api.PostAsync<OzelAlanTanimDto>("/api/ozel-alanlar/tanimlar/",
            new OzelAlanKaydetIstek("Ogrenci", "Çocuk sayısı", OzelAlanTipi.Sayi, false, 2, null));
        var ogrenci = KayitAc(sunucu, "Deniz Kara", 1000, 0, 1, DateTime.Today.AddMonths(1));
        var vm = await KartiAcAsync(1, 1);
        await DenemeSunucusu.Bekle(() => vm.EkBilgiler.Count == 2);
        // Both fields, the number one included, are edited through text values.
        Assert.True(vm.EkBilgiler.All(a => a.MetinMi));

        await vm.EkBilgiKaydetCommand.ExecuteAsync(null);
        // Only the empty required field is listed; the optional one may stay empty.
        Assert.Equal("Zorunlu alanlar boş: Meslek", vm.Durum);
        var yol = $"/api/ozel-alanlar/degerler/Ogrenci/{ogrenci.Id}";

        vm.EkBilgiler[0].MetinDeger = "Mühendis";
        vm.EkBilgiler[1].MetinDeger = "2";
        await vm.EkBilgiKaydetCommand.ExecuteAsync(null);
        Assert.Equal("Ek bilgiler kaydedildi.", vm.Durum);
        var okunan = (await api.GetAsync<List<OzelAlanDegerDto>>(yol)).Veri!;
        // Values come back in definition order, the number stored as the string 2.
        Assert.Equal(["Mühendis", "2"], okunan.Select(d => d.Deger));
    }

    [AvaloniaFact]
    public async Task Tahsilat_sayfasi_geciken_yaklasan_borclari_ve_bugunku_kasayi_toplar()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (api, _) = await DenemeSunucusu.GirisAsync();
        // Deniz: 2500 − 500 = 2000 over 2, so 1000 each, first due ten days ago.
        KayitAc(sunucu, "Deniz Kara", 2500, 500, 2, DateTime.Today.AddDays(-10));
        // Ece: 1800 − 300 = 1500 over 3, so 500 each, first due in three days.
        KayitAc(sunucu, "Ece Ak", 1800, 300, 3, DateTime.Today.AddDays(3));

        var vm = new TahsilatViewModel(api);
        // Two rows are expected, the overdue one listed first.
        await DenemeSunucusu.Bekle(() => vm.Borclar.Count == 2);
        Assert.True(vm.Borclar[0] is { Gecikti: true, OgrenciAdi: "Deniz Kara", Kalan: 1000 });
        Assert.Equal((1, 1000m, 1, 500m), (vm.GecikenAdet, vm.GecikenToplam, vm.YaklasanAdet, vm.YaklasanToplam));
        // The cash box holds today's two down payments, 500 + 300 = 800.
        Assert.Equal((2, 800m), (vm.KasaAdet, vm.KasaToplam));
        Assert.Equal("Nakit", vm.Kasa[0].OdemeYontemi);
    }
}
