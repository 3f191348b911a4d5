/*
 * Headless Avalonia tests for the reports screen: each test starts its own test server, seeds its
 * store directly and through the API, then builds a RaporlarViewModel and checks its figures,
 * lists, status texts and layout. RaporlaAsync creates the view model, waits for it to go idle,
 * and can rerun the refresh for a chosen date range. EgitimEkle adds a catalog institution and a
 * training, and BelgeliKayitAsync adds registrations whose certificates expire a set number of
 * days away. Direct store edits are made under depo.Kilit.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using ObsaRel.Api;
using ObsaRel.Desktop.Services;
using ObsaRel.Desktop.ViewModels.Rapor;
using ObsaRel.Desktop.Views.Rapor;
using ObsaRel.Shared.Crm;
using ObsaRel.Shared.Kayit;
using ObsaRel.Shared.Rapor;
using Xunit;

namespace ObsaRel.Tests;

public class RaporTestleri
{
    /// <summary>
    /// Passed as the last argument of the call that marks an application as abandoned; the first
    /// test expects exactly one loss row, labelled "Fiyat yüksek".
    /// </summary>
    private static readonly Guid FiyatYuksek = Guid.Parse("0f1c2d3e-0000-4000-8000-000000000031");

    private static async Task<RaporlarViewModel> RaporlaAsync(ApiClient api, List<string> izinler,
        DateTimeOffset? baslangic = null, DateTimeOffset? bitis = null)
    {
        var vm = new RaporlarViewModel(api, izinler);
        // Waits until Mesgul is false, so any work the constructor began is finished before the
        // range is changed or the result is read.
        await DenemeSunucusu.Bekle(() => !vm.Mesgul);
        // With no start date the view model keeps its own default range; bitis is applied only
        // together with baslangic.
        if (baslangic is null) return vm;
        (vm.Baslangic, vm.Bitis) = (baslangic, bitis);
        // Both dates are set first; the refresh is then awaited so the assertions see the new
        // range.
        await vm.YenileCommand.ExecuteAsync(null);
        return vm;
    }

    /// <summary>Katalogda bir ortak kurum ve ona bağlı bir eğitim.</summary>
    private static Egitim EgitimEkle(Depo depo, string kurum)
    {
        // Single() throws unless the seeded store holds exactly one institution.
        var katalogKurumu = new KatalogKurumu { KurumId = depo.Kurumlar.Single().Id, Ad = kurum };
        var egitim = new Egitim { KurumId = katalogKurumu.KurumId, KatalogKurumuId = katalogKurumu.Id, Ad = "Forklift" };
        // Both lists are changed under the store's lock, the same lock the test uses for its other
        // direct edits.
        lock (depo.Kilit) { depo.KatalogKurumlari.Add(katalogKurumu); depo.Egitimler.Add(egitim); }
        return egitim;
    }

    /// <summary>Belgesinin geçerliliği bugünden <paramref name="gun"/> gün sonra dolan bir kayıt.</summary>
    private static async Task BelgeliKayitAsync(Depo depo, ApiClient api, Egitim egitim, string ad, int gun)
    {
        var kayit = depo.KayitAc(depo.Kurumlar.Single().Id, new Ogrenci { AdSoyad = ad, Telefon = "0532" },
            egitim.Id, egitim.Ad, null, 1000, 1000, 0, DateTime.Today, depo.Oturumlar.First());
        // The certificate was issued a year ago and expires gun days from today (negative means
        // already expired); its number "B-" plus the name comes back as BelgeNo.
        Assert.True((await api.PostAsync<object>($"/api/kayit/kayitlar/{kayit.Id}/belge",
            new SertifikaKaydetIstek($"B-{ad}", DateTime.UtcNow.AddYears(-1), DateTime.Today.AddDays(gun).ToUniversalTime()))).Ok);
    }

    [AvaloniaFact]
    public async Task Huni_kaynak_kayip_performans_ve_gelir_secilen_donemden_hesaplanir()
    {
        // await using disposes this test's server when the test ends.
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var depo = sunucu.Depo;
        var egitim = EgitimEkle(depo, "MEB");
        var (api, oturum) = await DenemeSunucusu.GirisAsync();
        var basvurular = new List<Guid>();
        // Two applications come from Instagram and one has no source, which yields the rows
        // Instagram 2/1 and "Belirtilmemiş" 1/0.
        foreach (var (telefon, kaynak) in new[] { ("0506 111 22 33", "Instagram"), ("0506 111 22 34", "Instagram"), ("0506 111 22 35", null) })
            basvurular.Add((await api.PostAsync<BasvuruDto>("/api/crm/basvurular", new BasvuruOlusturIstek(telefon, "Aday", kaynak, null))).Veri!.Id);
        // The second application is abandoned with the price reason, which is counted as the
        // single loss.
        await api.PostAsync<object>($"/api/crm/basvurular/{basvurular[1]}/arama",
            new AramaEkleIstek(null, BasvuruDurumu.Vazgecti, null, FiyatYuksek));
        await api.PostAsync<object>($"/api/crm/basvurular/{basvurular[2]}/arama",
            new AramaEkleIstek(null, BasvuruDurumu.UlasilamadiSonrakiGun, null, null));
        // 3000 ₺: 1000 peşinat, iki 1000'lik taksit; ilki on gün önce vadeliydi, 400'ü ödenir.
        Assert.True((await api.PostAsync<object>("/api/kayit/donusum", new DonusumIstek(basvurular[0], "Ali Veli", null, null,
            egitim.Id, 3000, 1000, 2, DateTime.Today.AddDays(-10)))).Ok);
        // The conversion must have created exactly one registration; the payment below is made
        // against it.
        var kayit = depo.Kayitlar.Single();
        Assert.True((await api.PostAsync<object>("/api/odeme/tahsilat",
            new TahsilatIstek(kayit.Id, null, 400, OdemeYontemi.Nakit, null, null))).Ok);
        // Dönem dışı: iki ay önceki başvuru ve ödeme sayılmaz.
        lock (depo.Kilit)
        {
            // These rows skip the API and are dated two months back, so a correct filter keeps the
            // totals at 3 applications and 1400, not 2399.
            depo.Basvurular.Add(new Basvuru { KurumId = kayit.KurumId, Telefon = "0506 000", OlusturmaTarihi = DateTime.Now.AddMonths(-2) });
            depo.Odemeler.Add(new Odeme { KurumId = kayit.KurumId, KayitId = kayit.Id, Tutar = 999, Tarih = DateTime.Now.AddMonths(-2) });
        }

        // Bitiş günü dahildir: doğu saat diliminde seçilen bugün de bugündür.
        var bugun = new DateTimeOffset(DateTime.Today.Ticks, TimeSpan.FromHours(3));
        // The range runs from seven days ago to today, both at +3 hours.
        var vm = await RaporlaAsync(api, oturum.Izinler, bugun.AddDays(-7), bugun);
        // No certificates were seeded here, so the renewal status text reports an empty list.
        Assert.Equal("Bu aralıkta yenilenecek belge yok.", vm.Durum);
        Assert.Equal(3, vm.HuniToplam);
        // The six stage counts add up to HuniToplam: 0+0+1+0+1+1 = 3.
        Assert.Equal([0, 0, 1, 0, 1, 1], vm.Huni.Select(h => h.Sayi));
        Assert.Equal([new KaynakSatiri("Instagram", 2, 1), new KaynakSatiri("Belirtilmemiş", 1, 0)], vm.Kaynaklar);
        Assert.Equal(new KayipSatiri("Fiyat yüksek", 1), Assert.Single(vm.Kayiplar));
        Assert.Equal(new PerformansSatiri("Sistem Yöneticisi", 2, 1, 1, 3000, null, null), Assert.Single(vm.Performans));
        // Collected 1000 + 400 = 1400; the first 1000 instalment fell due ten days ago and 400 of
        // it was paid, so 600 is overdue; the second instalment, 1000, is still pending.
        Assert.True(vm.Gelir is { Tahsilat: 1400, BekleyenTaksit: 1000, GecikenBorc: 600 });
        Assert.Equal(1400, vm.AylikGelirler.Sum(a => a.Tutar));
        // There is one month with income, so the chart maximum equals its 1400.
        Assert.Equal(1400, (decimal)vm.AyMax);
        Assert.Equal(new SertifikaSatiri("MEB", 1, 0, 0, 0), Assert.Single(vm.Sertifikalar));

        // Veri olmayan dönem: sayımlar sıfır, listeler boş.
        var gecenYil = new DateTimeOffset(DateTime.Today.Year - 1, 1, 1, 0, 0, 0, TimeSpan.FromHours(3));
        // A four-day range early last year holds none of the seeded data.
        vm = await RaporlaAsync(api, oturum.Izinler, gecenYil, gecenYil.AddDays(3));
        Assert.Equal(0, vm.HuniToplam);
        Assert.Empty(vm.Kaynaklar);
        Assert.Empty(vm.Kayiplar);
        Assert.Equal(0, vm.Gelir!.Tahsilat);
        // Even an empty range still gives one month bucket, with a total of 0.
        Assert.Equal(0, Assert.Single(vm.AylikGelirler).Tutar);
    }

    [AvaloniaFact]
    public async Task Yenileme_listesi_dolan_belgeyi_gosterir_pencereye_gore_suzulur_donem_listesi_durumla_suzulur()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var depo = sunucu.Depo;
        var egitim = EgitimEkle(depo, "MEB");
        var (api, oturum) = await DenemeSunucusu.GirisAsync();
        // Expiry offsets of -5, 60 and 200 days; the default window lists the first two but not
        // the 200-day one.
        foreach (var (ad, gun) in new[] { ("Ali Veli", -5), ("Ece Ak", 60), ("Can Er", 200) })
            await BelgeliKayitAsync(depo, api, egitim, ad, gun);

        var vm = await RaporlaAsync(api, oturum.Izinler);
        Assert.Equal(["Ali Veli", "Ece Ak"], vm.Yenilemeler.Select(y => y.OgrenciAdi));
        Assert.True(vm.Yenilemeler[0] is { KalanGun: -5, SuresiDoldu: true, BelgeNo: "B-Ali Veli" });
        Assert.Equal("2 belge yenileme araması bekliyor.", vm.Durum);
        vm.SecilenYenilemePencere = "Süresi dolanlar";
        // Changing the window reloads the list in the background, so the test polls until only the
        // expired certificate remains.
        await DenemeSunucusu.Bekle(() => vm.Yenilemeler.Count == 1);
        Assert.Equal("Ali Veli", Assert.Single(vm.Yenilemeler).OgrenciAdi);

        // Exporting before an institution is chosen only sets the status text.
        await vm.KurumListesiCsvCommand.ExecuteAsync(null);
        Assert.Equal("Önce kurum seçin.", vm.Durum);
        vm.SecilenListeKurum = Assert.Single(vm.KurumSecenekleri);
        // None of the registrations has this status, so the export finds no rows.
        vm.SecilenListeDurum = "Teslim Edildi";
        await vm.KurumListesiCsvCommand.ExecuteAsync(null);
        Assert.Equal("Bu filtrelerle kayıt bulunamadı.", vm.Durum);
        // Doğu saat diliminde seçilen bugün bugünün kayıtlarını bulur; kaydetme penceresi olmadan durum boş kalır.
        var bugun = new DateTimeOffset(DateTime.Today.Ticks, TimeSpan.FromHours(3));
        (vm.Baslangic, vm.Bitis, vm.SecilenListeDurum, vm.Durum) = (bugun, bugun, "Tümü", null);
        await vm.KurumListesiCsvCommand.ExecuteAsync(null);
        Assert.Null(vm.Durum);
    }

    [AvaloniaFact]
    public async Task Yenileme_listesi_sigmayan_satirlari_kaydirarak_gosterir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var depo = sunucu.Depo;
        var egitim = EgitimEkle(depo, "MEB");
        var (api, oturum) = await DenemeSunucusu.GirisAsync();
        // Twelve certificates expire 1 to 12 days out, so all of them fall inside the default
        // window.
        for (var gun = 1; gun <= 12; gun++)
            await BelgeliKayitAsync(depo, api, egitim, $"Kursiyer {gun}", gun);
        var vm = await RaporlaAsync(api, oturum.Izinler);
        Assert.Equal(12, vm.Yenilemeler.Count);

        // Sekmenin üç paneli 700 yüksekliğe sığmaz.
        var pencere = new Window { Width = 1400, Height = 700, Content = new RaporlarView { DataContext = vm } };
        pencere.Show();
        var sekmeler = pencere.GetVisualDescendants().OfType<TabControl>().Single();
        // The Sertifikalar tab is selected so that its panels are built and measured.
        sekmeler.SelectedItem = sekmeler.Items.OfType<TabItem>().Single(t => "Sertifikalar".Equals(t.Header));
        pencere.UpdateLayout();
        var liste = pencere.GetVisualDescendants().OfType<ItemsControl>().Single(i => i.ItemsSource == vm.Yenilemeler);
        // The nearest scroller's content being taller than its viewport shows that the list
        // overflows.
        Assert.True(liste.FindAncestorOfType<ScrollViewer>() is { } kaydirici && kaydirici.Extent.Height > kaydirici.Viewport.Height);
        // Her kaydırıcı sonuna kaydırılınca son satır pencerenin içine girer.
        var sonSatir = liste.ContainerFromIndex(11)!;
        // Every scroller above the last row is scrolled to its end, nested ones included, and
        // layout is updated after each step so the next scroller measures the new offsets.
        foreach (var k in sonSatir.GetVisualAncestors().OfType<ScrollViewer>())
        {
            k.ScrollToEnd();
            pencere.UpdateLayout();
        }
        // The bottom edge of the last row, mapped into window coordinates, must lie inside the
        // client area.
        Assert.True(sonSatir.TranslatePoint(new Point(0, sonSatir.Bounds.Height), pencere)!.Value.Y <= pencere.ClientSize.Height);
    }
}
