/*
 * Drives the desktop view models for CSV import, branches, institutions and the audit and webhook
 * logs against a server started in-process by DenemeSunucusu, then checks both what each view
 * model reports and what landed in the server's in-memory Depo. Every test starts its own server
 * under await using, logs in to get an API client, and builds view models on that client. Writes
 * to Depo from the test take depo.Kilit, the same lock the server's handlers take. CSV files are
 * made in the temp folder by Csv, and each test deletes its own file at the end.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using Avalonia.Headless.XUnit;
using ObsaRel.Api;
using ObsaRel.Desktop.ViewModels.Ayar;
using ObsaRel.Desktop.ViewModels.Katalog;
using ObsaRel.Shared.Dtos;
using Xunit;

namespace ObsaRel.Tests;

public class AktarimTestleri
{
    /// <summary>Seçilen türün şablon başlığıyla (CsvServisi'nin yazdığı gibi BOM'lu UTF-8) geçici bir CSV.</summary>
    private static string Csv(AktarimTuru tur, params string[] satirlar)
    {
        // A fresh Guid in the name keeps concurrent tests from sharing a file; the helper never
        // deletes it.
        var yol = Path.Combine(Path.GetTempPath(), $"aktarim-{Guid.NewGuid():N}.csv");
        // The first line is the chosen type's SablonBaslik joined with ';' so the import maps
        // columns by the template; rows are joined with '\n'.
        File.WriteAllText(yol, string.Join('\n', [string.Join(';', tur.SablonBaslik), .. satirlar]), new UTF8Encoding(true));
        return yol;
    }

    [AvaloniaFact]
    public async Task Ogrenci_onizlemesi_yazmaz_uygulama_eklenebilir_satirlari_kayit_tahsilat_ve_planla_yazar()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (api, _) = await DenemeSunucusu.GirisAsync();
        var depo = sunucu.Depo;
        // Only this training is added, so the first two rows match and the "Muhasebe" row cannot.
        lock (depo.Kilit)
            depo.Egitimler.Add(new Egitim { KurumId = depo.Kurumlar.Single().Id, Ad = "İş Güvenliği Uzmanlığı" });
        var vm = new AktarimViewModel(api);
        // With no file chosen, preview only sets a message.
        await vm.OnizleCommand.ExecuteAsync(null);
        Assert.Equal("Önce bir CSV dosyası seçin.", vm.Durum);

        vm.DosyaYolu = Csv(vm.SecilenTur,
            "Ayşe Yılmaz;0532 111 22 33;11111111110;ayse@ornek.com;İş Güvenliği Uzmanlığı;12.500;2.500;4;01.09.2026",
            "Ali Kaya;0533 000 00 00;;;İş Güvenliği Uzmanlığı;3.000,50;3.000,50;0;",
            "Veli Can;0534 000 00 00;;;Muhasebe;5.000;;2;01.10.2026");
        await vm.OnizleCommand.ExecuteAsync(null);
        // Three data rows: Ayşe and Ali are valid, Veli fails; nothing is skipped yet.
        Assert.Equal((3, 2, 0, 1), (vm.Toplam, vm.Basarili, vm.Atlanan, vm.Hatali));
        // Rows are numbered with the header as row 1, so Veli's line is row 4.
        Assert.Equal("Eğitim bulunamadı: Muhasebe", vm.Satirlar.Single(s => s.SatirNo == 4).Mesaj);
        Assert.True(vm.Uygulanabilir);
        // Preview must not write anything to the server.
        Assert.Empty(depo.Ogrenciler);

        await vm.UygulaCommand.ExecuteAsync(null);
        Assert.Equal("Aktarım tamamlandı: 2 eklendi, 0 atlandı, 1 hatalı satır.", vm.Durum);
        Assert.False(vm.Uygulanabilir);
        Assert.Equal(["Ayşe Yılmaz", "Ali Kaya"], depo.Ogrenciler.Select(o => o.AdSoyad));
        var kayit = depo.Kayitlar.Single(k => k.OgrenciId == depo.Ogrenciler[0].Id);
        // "12.500" is read with '.' as a thousands separator, giving 12500.
        Assert.Equal(12500, kayit.Ucret);
        // Ali's "3.000,50" uses a decimal comma, giving 3000.50; each row's paid amount becomes
        // one payment, dated today.
        Assert.Equal([2500m, 3000.50m], depo.Odemeler.Select(o => o.Tutar));
        Assert.All(depo.Odemeler, o => Assert.Equal(DateTime.Today, o.Tarih.Date));
        var plan = depo.Taksitler.Where(t => t.KayitId == kayit.Id).ToList();
        // 12500 fee minus 2500 paid leaves 10000, split into 4 instalments of 2500, monthly from
        // 01.09.2026 to 01.12.2026.
        Assert.Equal([2500m, 2500m, 2500m, 2500m], plan.Select(t => t.Tutar));
        Assert.Equal([new DateTime(2026, 9, 1), new DateTime(2026, 12, 1)], [plan[0].VadeTarihi, plan[3].VadeTarihi]);
        // Ali paid in full with 0 instalments, so only Ayşe's four instalments exist.
        Assert.Equal(4, depo.Taksitler.Count);

        // Aynı dosya yeniden: iki kişi bu eğitime zaten kayıtlı, yalnız hatalı satır kalır.
        await vm.OnizleCommand.ExecuteAsync(null);
        // Both earlier rows are now skipped as duplicates; with only the failing row left there is
        // nothing to apply.
        Assert.Equal((0, 2, 1), (vm.Basarili, vm.Atlanan, vm.Hatali));
        Assert.False(vm.Uygulanabilir);
        File.Delete(vm.DosyaYolu!);
    }

    [AvaloniaFact]
    public async Task Basvuru_aktarimi_havuzdaki_telefonu_atlar_bilinmeyen_kaynagi_listeye_ekler()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (api, oturum) = await DenemeSunucusu.GirisAsync();
        var depo = sunucu.Depo;
        // Puts this phone in the application pool before the import runs.
        depo.BasvuruEkle(depo.OturumBul(oturum.AccessToken)!, "0506 111 22 33", "Mehmet Demir", null, null);
        var vm = new AktarimViewModel(api) { SecilenTur = AktarimViewModel.Turler[1] };
        // The first row writes the same number as "+90 506 111 2233"; the test expects it to match
        // the pooled one and be skipped. The third row has no phone and fails.
        var yol = vm.DosyaYolu = Csv(vm.SecilenTur, "+90 506 111 2233;Mehmet;Instagram", "0507 222 33 44;Zeynep;Instagram", ";Adsız;");
        await vm.UygulaCommand.ExecuteAsync(null);
        Assert.Equal((1, 1, 1), (vm.Basarili, vm.Atlanan, vm.Hatali));
        // The existing record keeps its name "Mehmet Demir"; it is not replaced by the row's
        // "Mehmet".
        Assert.Equal(["Mehmet Demir", "Zeynep"], depo.Basvurular.Select(b => b.Ad));
        // The unknown source is added to the Kaynak list once, although two rows name it.
        Assert.Equal("Instagram", Assert.Single(depo.ListeOgeleri, l => l.Liste == "Kaynak").Deger);
        vm.SecilenTur = AktarimViewModel.Turler[0];
        // Changing the import type clears the chosen file, which is why the path is kept in a
        // local for deletion.
        Assert.Null(vm.DosyaYolu);
        File.Delete(yol);
    }

    [AvaloniaFact]
    public async Task Denetim_gunlugu_en_yeni_ustte_listelenir_ve_kayit_turune_gore_suzulur()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (api, oturum) = await DenemeSunucusu.GirisAsync();
        var subeler = new SubelerViewModel(api) { Ad = "Kadıköy" };
        await subeler.KaydetCommand.ExecuteAsync(null);
        var kurumlar = new KurumlarViewModel(api) { Ad = "Halk Eğitim" };
        await kurumlar.KaydetCommand.ExecuteAsync(null);

        var denetim = new DenetimViewModel(api);
        await denetim.YenileCommand.ExecuteAsync(null);
        // The institution was saved after the branch, so it comes first in the newest-first order.
        Assert.Equal(["Kurum", "Sube"], denetim.Liste.Select(s => s.Varlik));
        Assert.Equal("2 olay listeleniyor (en yeni üstte).", denetim.Durum);

        denetim.SecilenVarlik = "Sube";
        await denetim.YenileCommand.ExecuteAsync(null);
        var satir = Assert.Single(denetim.Liste);
        // For an added branch the changed-fields column holds the branch name and the user column
        // holds the logged-in user.
        Assert.Equal(("Ekle", "Kadıköy", oturum.AdSoyad), (satir.Eylem, satir.DegisenAlanlar, satir.Kullanici));
        denetim.SecilenVarlik = "Odeme";
        await denetim.YenileCommand.ExecuteAsync(null);
        Assert.Empty(denetim.Liste);
        Assert.Equal("Kayıt bulunamadı.", denetim.Durum);
    }

    [AvaloniaFact]
    public async Task Webhook_her_istegi_gunluge_yazar_islenemeyen_yeniden_islenince_basvuru_eklenir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (api, _) = await DenemeSunucusu.GirisAsync();
        // Sets the webhook secret directly on the server's single institution.
        sunucu.Depo.Kurumlar.Single().WebhookSecret = "gizli";
        using var http = new HttpClient { BaseAddress = new Uri(Environment.GetEnvironmentVariable("OBSAREL_API")!) };
        async Task<int> Gonder(string govde, string secret)
        {
            var istek = new HttpRequestMessage(HttpMethod.Post, "/api/webhooks/basvuru/merkez") { Content = new StringContent(govde) };
            // The signature is the HMAC-SHA256 of the UTF-8 body keyed by the secret, sent as
            // uppercase hex in X-Imza.
            istek.Headers.Add("X-Imza", Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(govde))));
            return (int)(await http.SendAsync(istek)).StatusCode;
        }
        Assert.Equal(200, await Gonder("""{"telefon":"0505 000 00 01","ad":"Ece","mesaj":"Fiyat?"}""", "gizli"));
        // A body signed with the wrong secret gets 401; a body with no phone gets 400, and only
        // Ece is added.
        Assert.Equal(401, await Gonder("""{"telefon":"0505 000 00 02","ad":"Can"}""", "yanlis"));
        Assert.Equal(400, await Gonder("""{"ad":"Telefonsuz"}""", "gizli"));
        Assert.Equal(["Ece"], sunucu.Depo.Basvurular.Select(b => b.Ad));

        var denetim = new DenetimViewModel(api);
        await denetim.WebhookYenileCommand.ExecuteAsync(null);
        // All three requests are logged, including the two rejected ones.
        Assert.Equal("3 istek listeleniyor — 2 tanesi işlenemedi.", denetim.WebhookDurum);
        denetim.SecilenWebhook = denetim.Webhooklar.Single(w => w.Sonuc == WebhookSonucu.Islendi);
        await denetim.YenidenIsleCommand.ExecuteAsync(null);
        Assert.Equal("Bu istek zaten başarıyla işlenmiş.", denetim.WebhookDurum);

        denetim.SadeceHatali = true;
        await denetim.WebhookYenileCommand.ExecuteAsync(null);
        // The failures-only filter keeps the malformed and the bad-signature requests, in this
        // order.
        Assert.Equal([WebhookSonucu.BozukMesaj, WebhookSonucu.ImzaHatasi], denetim.Webhooklar.Select(w => w.Sonuc));
        denetim.SecilenWebhook = denetim.Webhooklar[0];
        await denetim.YenidenIsleCommand.ExecuteAsync(null);
        Assert.Equal("Mesajda telefon yok.", denetim.WebhookDurum);
        denetim.SecilenWebhook = denetim.Webhooklar.Single(w => w.Telefon == "0505 000 00 02");
        await denetim.YenidenIsleCommand.ExecuteAsync(null);
        // The test expects the request rejected for its signature to go through when reprocessed,
        // adding Can to the pool.
        Assert.Equal("İstek işlendi; başvuru havuzuna eklendi.", denetim.WebhookDurum);
        Assert.Equal(["Ece", "Can"], sunucu.Depo.Basvurular.Select(b => b.Ad));
        // The failures-only list has been refreshed after reprocessing without calling
        // WebhookYenile, leaving just the malformed request.
        Assert.Equal([WebhookSonucu.BozukMesaj], denetim.Webhooklar.Select(w => w.Sonuc));
    }
}
