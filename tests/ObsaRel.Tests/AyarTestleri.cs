/*
 * Drives the settings view model against a fresh in-process server and checks both its state and
 * the server's store. Each test starts a server, logs in as the seeded administrator and builds an
 * AyarlarViewModel from that session's permissions. It waits for the first load before editing
 * anything. The tests cover three areas: institution branding and refund deduction, custom field
 * definitions per entity, and lookup list items whose active flag decides what the listing
 * endpoint returns.
 */
using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using ObsaRel.Desktop.ViewModels.Ayar;
using ObsaRel.Shared.Listeler;
using ObsaRel.Shared.OzelAlan;
using Xunit;

namespace ObsaRel.Tests;

public class AyarTestleri
{
    [AvaloniaFact]
    public async Task Marka_kaydedilir_yeniden_yuklenir_ve_sonraki_giriste_gelir_kesinti_0_100_disi_reddedilir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (api, oturum) = await DenemeSunucusu.GirisAsync();
        var vm = new AyarlarViewModel(api, oturum.Izinler);
        // The constructor starts loading without being awaited. The test polls until the seeded
        // receipt prefix and deduction appear, so edits begin only after the load has settled.
        await DenemeSunucusu.Bekle(() => vm.MakbuzOnEk == "MKB" && vm.IadeKesinti == "10");

        // A deduction of 150 falls outside 0–100 and is rejected with a message.
        vm.IadeKesinti = "150";
        await vm.KaydetCommand.ExecuteAsync(null);
        Assert.Equal("İade kesintisi 0-100 arası bir sayı olmalıdır.", vm.Durum);
        // Reading the store directly shows the rejected value never reached the server, which
        // still holds the seeded 10.
        Assert.Equal(10, sunucu.Depo.Kurumlar.Single().IadeKesintiYuzde);

        // Leading and trailing spaces are expected to be trimmed, because the reload below
        // compares against the trimmed name. An empty receipt prefix is accepted.
        vm.GorunenAd = "  Işık Akademi ";
        vm.RenkSecCommand.Execute(AyarlarViewModel.HazirRenkler[4]);
        vm.MakbuzOnEk = "";
        vm.IadeKesinti = "15";
        vm.KvkkMetni = "Verileriniz saklanır.";
        await vm.KaydetCommand.ExecuteAsync(null);
        Assert.Equal("Ayarlar kaydedildi; marka rengi uygulandı.", vm.Durum);
        // A successful save also applies the chosen colour to the application-wide VurguFirca
        // brush, so the accent changes without reopening the program.
        Assert.Equal(Color.Parse("#C2485B"), ((SolidColorBrush)Application.Current!.Resources["VurguFirca"]!).Color);

        // A second view model loads from the server, which shows the values were persisted rather
        // than kept in the first instance.
        var yeni = new AyarlarViewModel(api, oturum.Izinler);
        await DenemeSunucusu.Bekle(() => yeni.GorunenAd == "Işık Akademi");
        Assert.Equal(("#C2485B", "", "15", "Verileriniz saklanır."), (yeni.VurguRenk, yeni.MakbuzOnEk, yeni.IadeKesinti, yeni.KvkkMetni));
        // A fresh login carries the new accent colour in its session, so the next start is branded
        // too.
        Assert.Equal("#C2485B", (await DenemeSunucusu.GirisAsync()).Oturum.VurguRenk);
        // Exactly one institution audit entry is expected, listing the five changed fields in this
        // order. The earlier rejected save must not have produced one.
        Assert.Equal("GorunenAd, VurguRenk, MakbuzOnEk, KvkkMetni, IadeKesintiYuzde",
            sunucu.Depo.Denetimler.Single(d => d.Varlik == "Kurum").Ozet);
    }

    [AvaloniaFact]
    public async Task Ozel_alan_tanimi_eklenir_ve_kaldirilir()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (api, oturum) = await DenemeSunucusu.GirisAsync();
        // Index 1 of VarlikSecenekleri is the entity whose stored definitions get Varlik
        // "Basvuru", as checked below.
        var vm = new AyarlarViewModel(api, oturum.Izinler) { SecilenVarlik = AyarlarViewModel.VarlikSecenekleri[1] };

        // Adding with no name is rejected before any type-specific check runs.
        await vm.OzelAlanEkleCommand.ExecuteAsync(null);
        Assert.Equal("Alan adı gereklidir.", vm.Durum);
        vm.YeniAlanAdi = "Öğrenim durumu";
        vm.SecilenTip = AyarlarViewModel.TipSecenekleri.Single(t => t.Tip == OzelAlanTipi.Secim);
        // Choosing the selection type turns on SecimTipiMi, the flag the options input depends on.
        Assert.True(vm.SecimTipiMi);
        // Options made only of commas and spaces count as none.
        vm.YeniAlanSecenekler = " , ";
        await vm.OzelAlanEkleCommand.ExecuteAsync(null);
        Assert.Equal("Seçim listesi için en az bir seçenek girin.", vm.Durum);

        // Options are split on both commas and line breaks and then trimmed, so this input yields
        // exactly three entries.
        vm.YeniAlanSecenekler = "Lise, Lisans,\nYüksek lisans";
        vm.YeniAlanZorunlu = true;
        await vm.OzelAlanEkleCommand.ExecuteAsync(null);
        Assert.Equal("Alan eklendi; ilgili kartlarda görünecek.", vm.Durum);
        var alan = Assert.Single(vm.OzelAlanlar);
        Assert.Equal(("Öğrenim durumu", OzelAlanTipi.Secim, true), (alan.Ad, alan.Tip, alan.Zorunlu));
        var tanim = sunucu.Depo.OzelAlanTanimlari.Single();
        Assert.Equal(("Basvuru", "Lise|Lisans|Yüksek lisans"), (tanim.Varlik, string.Join("|", tanim.Secenekler)));
        // A successful add clears the name input for the next entry.
        Assert.Equal("", vm.YeniAlanAdi);

        // Changing entity reloads the field list for it. The other entity has no fields, and
        // switching back shows the new one again.
        vm.SecilenVarlik = AyarlarViewModel.VarlikSecenekleri[0];
        await DenemeSunucusu.Bekle(() => vm.OzelAlanlar.Count == 0);
        vm.SecilenVarlik = AyarlarViewModel.VarlikSecenekleri[1];
        await DenemeSunucusu.Bekle(() => vm.OzelAlanlar.Count == 1);
        vm.SecilenOzelAlan = vm.OzelAlanlar[0];
        // Removal drops only the definition; the status text says values entered earlier stay
        // stored.
        await vm.OzelAlanSilCommand.ExecuteAsync(null);
        Assert.Equal("Alan kaldırıldı; daha önce girilmiş değerler saklanmaya devam eder.", vm.Durum);
        Assert.Empty(vm.OzelAlanlar);
    }

    [AvaloniaFact]
    public async Task Liste_ogesi_eklenir_ve_pasife_alininca_basvuru_ekranindan_duser()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (api, oturum) = await DenemeSunucusu.GirisAsync();
        var vm = new AyarlarViewModel(api, oturum.Izinler);
        // The initially selected list starts with three seeded items, so a new item gets order
        // number 4.
        await DenemeSunucusu.Bekle(() => vm.ListeOgeleri.Count == 3);

        await vm.ListeOgesiEkleCommand.ExecuteAsync(null);
        Assert.Equal("Değer gereklidir.", vm.Durum);
        // The value is expected to be saved trimmed.
        vm.YeniOgeDegeri = " Telefona ulaşılamadı ";
        await vm.ListeOgesiEkleCommand.ExecuteAsync(null);
        Assert.Equal("Liste öğesi eklendi.", vm.Durum);
        var oge = vm.ListeOgeleri[^1];
        // A new item goes into the currently selected list with the next order number and starts
        // active.
        Assert.Equal(("VazgecmeNedeni", "Telefona ulaşılamadı", 4, true), (oge.Liste, oge.Deger, oge.Sira, oge.Aktif));

        // Reads this list's values through the listing endpoint, where inactive items are expected
        // to be left out.
        async Task<List<string>> BasvuruNedenleri() =>
            (await api.GetAsync<List<ListeOgesiDto>>("/api/listeler?liste=VazgecmeNedeni")).Veri!.Select(l => l.Deger).ToList();
        Assert.Contains("Telefona ulaşılamadı", await BasvuruNedenleri());

        vm.SecilenOge = oge;
        // Toggling flips the selected item's Aktif flag. The item stays in the settings list but
        // disappears from the listing endpoint.
        await vm.ListeOgesiAktifDegistirCommand.ExecuteAsync(null);
        Assert.Equal("Öğenin durumu değiştirildi.", vm.Durum);
        Assert.False(vm.ListeOgeleri.Single(l => l.Id == oge.Id).Aktif);
        Assert.DoesNotContain("Telefona ulaşılamadı", await BasvuruNedenleri());

        // The second list option has no items, so selecting it reloads to an empty list.
        vm.SecilenListe = AyarlarViewModel.ListeSecenekleri[1];
        await DenemeSunucusu.Bekle(() => vm.ListeOgeleri.Count == 0);
    }
}
