// Deneme sunucusu (stand-in): raporlar — performans, huni, kaynak, kayıp, gelir, sertifika; dönem listesi ve yenileme fırsatları.
using ObsaRel.Shared.Crm;
using ObsaRel.Shared.Kayit;
using ObsaRel.Shared.Rapor;

namespace ObsaRel.Api;

public partial class Depo
{
    /// <summary>Kaydın yazıldığı personel: kayda dönüşen başvurunun atananı, yoksa kaydı açan.</summary>
    public Guid KayitSahibi(Kayit k) => Basvurular.FirstOrDefault(b => b.KayitId == k.Id)?.AtananId ?? k.KaydedenId;

    /// <summary>Başvurularla çalışan (rolü bir Basvurular iznini veren) kullanıcı.</summary>
    public bool BasvuruCalisani(Kullanici u) =>
        Roller.FirstOrDefault(r => r.Id == u.RolId)?.Izinler.Any(i => i.Anahtar.StartsWith("Basvurular")) == true;
}

public class RaporUcNoktalari : IUcNoktaGrubu
{
    private const string Belirtilmemis = "Belirtilmemiş";

    public void Esle(WebApplication app)
    {
        var rapor = app.MapGroup("/api/rapor");

        // Kişi başına: aralıktaki aramaları, ulaşılanlar (sonucu "Ulaşılamadı" olmayanlar), aralıkta açılan
        // iptal edilmemiş kayıtları ve bunların anlaşılan ücret toplamı (ciro). Hedef girilen bir yer yok: null.
        rapor.MapGet("/performans", (DateTime? baslangic, DateTime? bitis, Guid? subeId, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            var icinde = Aralik(baslangic, bitis);
            lock (depo.Kilit)
            {
                var aramalar = depo.Basvurular.Where(b => b.KurumId == o.KurumId).SelectMany(b => b.Aramalar)
                    .Where(a => icinde(a.Tarih)).ToList();
                var kayitlar = depo.Kayitlar.Where(k => k.KurumId == o.KurumId && !k.IptalEdildi && icinde(k.KayitTarihi))
                    .Select(k => (k.Ucret, Sahip: depo.KayitSahibi(k))).ToList();
                return Results.Json(depo.Kullanicilar
                    .Where(u => u.KurumId == o.KurumId && (subeId is null || u.SubeId == subeId))
                    .Select(u => (u, Ara: aramalar.Where(a => a.ArayanId == u.Id).ToList(),
                        Kay: kayitlar.Where(k => k.Sahip == u.Id).ToList()))
                    .Where(x => x.Ara.Count > 0 || x.Kay.Count > 0 || (x.u.Aktif && depo.BasvuruCalisani(x.u)))
                    .Select(x => new PerformansSatiri(x.u.AdSoyad, x.Ara.Count,
                        x.Ara.Count(a => a.Durum != BasvuruDurumu.UlasilamadiSonrakiGun), x.Kay.Count,
                        x.Kay.Sum(k => k.Ucret), null, null))
                    .OrderByDescending(p => p.KayitSayisi).ThenBy(p => p.AdSoyad).ToList());
            }
        }).Izin("Raporlar.Performans");

        // Huni, kaynak ve kayıp aynı kümeye bakar: aralıkta açılan başvurular, bugünkü durumlarıyla.
        rapor.MapGet("/huni", (DateTime? baslangic, DateTime? bitis, HttpContext ctx, Depo depo) =>
        {
            var b = Basvurular(depo, ctx.Oturum(), baslangic, bitis);
            int Say(BasvuruDurumu d) => b.Count(x => x.Durum == d);
            return Results.Json(new HuniDto(b.Count, Say(BasvuruDurumu.Yeni), Say(BasvuruDurumu.Arandi),
                Say(BasvuruDurumu.UlasilamadiSonrakiGun), Say(BasvuruDurumu.Ilgililiyor), Say(BasvuruDurumu.KayitOldu),
                Say(BasvuruDurumu.Vazgecti)));
        }).Izin("Raporlar.Huni");

        rapor.MapGet("/kaynak", (DateTime? baslangic, DateTime? bitis, HttpContext ctx, Depo depo) =>
            Results.Json(Basvurular(depo, ctx.Oturum(), baslangic, bitis).GroupBy(b => b.Kaynak ?? Belirtilmemis)
                .Select(g => new KaynakSatiri(g.Key, g.Count(), g.Count(b => b.Durum == BasvuruDurumu.KayitOldu)))
                .OrderByDescending(k => k.Basvuru).ThenBy(k => k.Kaynak).ToList()))
            .Izin("Raporlar.Huni");

        // Vazgeçen başvurunun nedeni, onu "Vazgeçti" yapan son aramada seçilen liste öğesidir.
        rapor.MapGet("/kayip", (DateTime? baslangic, DateTime? bitis, HttpContext ctx, Depo depo) =>
        {
            var vazgecen = Basvurular(depo, ctx.Oturum(), baslangic, bitis).Where(b => b.Durum == BasvuruDurumu.Vazgecti);
            lock (depo.Kilit)
                return Results.Json(vazgecen
                    .Select(b => b.Aramalar.Where(a => a.Durum == BasvuruDurumu.Vazgecti).MaxBy(a => a.Tarih)?.VazgecmeNedeniId)
                    .GroupBy(id => depo.ListeOgeleri.FirstOrDefault(l => l.Id == id)?.Deger ?? Belirtilmemis)
                    .Select(g => new KayipSatiri(g.Key, g.Count()))
                    .OrderByDescending(k => k.Sayi).ThenBy(k => k.Neden).ToList());
        }).Izin("Raporlar.Huni");

        // Tahsilat: aralıktaki ödemeler (iadeler eksi). Bekleyen / geciken: açık taksitlerin bugüne göre kalanları.
        // Şube süzgeci kaydı açan kullanıcının şubesine bakar.
        rapor.MapGet("/gelir", (DateTime? baslangic, DateTime? bitis, Guid? subeId, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            var icinde = Aralik(baslangic, bitis);
            var bugun = DateTime.Today;
            lock (depo.Kilit)
            {
                var kayitlar = depo.Kayitlar.Where(k => k.KurumId == o.KurumId
                        && (subeId is null || depo.Kullanicilar.FirstOrDefault(u => u.Id == k.KaydedenId)?.SubeId == subeId))
                    .ToDictionary(k => k.Id);
                var odemeler = depo.Odemeler.Where(x => kayitlar.ContainsKey(x.KayitId) && icinde(x.Tarih)).ToList();
                var acik = depo.Taksitler.Where(t => kayitlar.TryGetValue(t.KayitId, out var k) && !k.IptalEdildi && t.Kalan > 0)
                    .ToList();
                // Aralığın her takvim ayı bir satır; açık uçlar ilk ödemeye ve bugüne kadar uzanır.
                var aylik = new List<AylikGelir>();
                var ilk = baslangic?.Date ?? (odemeler.Count > 0 ? odemeler.Min(x => x.Tarih) : bugun);
                var son = bitis?.Date ?? bugun;
                for (var ay = new DateTime(ilk.Year, ilk.Month, 1); ay <= son; ay = ay.AddMonths(1))
                    aylik.Add(new AylikGelir($"{ay:yyyy-MM}",
                        odemeler.Where(x => x.Tarih.Year == ay.Year && x.Tarih.Month == ay.Month).Sum(x => x.Tutar)));
                return Results.Json(new GelirDto(odemeler.Sum(x => x.Tutar),
                    acik.Where(t => t.VadeTarihi.Date >= bugun).Sum(t => t.Kalan),
                    acik.Where(t => t.VadeTarihi.Date < bugun).Sum(t => t.Kalan), aylik));
            }
        }).Izin("Raporlar.Gelir");

        // İptal edilmemiş kayıtlar, eğitimin sertifikalandıran kurumuna göre, sertifika durumu sayılarıyla.
        rapor.MapGet("/sertifika", (HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
                return Results.Json(depo.Kayitlar.Where(k => k.KurumId == o.KurumId && !k.IptalEdildi)
                    .GroupBy(k => KurumAdi(depo, k) ?? Belirtilmemis)
                    .Select(g => new SertifikaSatiri(g.Key, g.Count(k => k.SertifikaDurumu == SertifikaDurumu.Bekliyor),
                        g.Count(k => k.SertifikaDurumu == SertifikaDurumu.Tamamlandi),
                        g.Count(k => k.SertifikaDurumu == SertifikaDurumu.Basildi),
                        g.Count(k => k.SertifikaDurumu == SertifikaDurumu.TeslimEdildi)))
                    .OrderBy(s => s.Kurum).ToList());
        }).Izin("Raporlar.Sertifika");

        // Geçerliliği bugünden en geç "gun" gün sonra biten belgeler; dolmuş olanların hepsi dahil.
        app.MapGet("/api/kayit/sertifikalar/yenileme", (int? gun, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            var bugun = DateTime.Today;
            var sinir = bugun.AddDays(gun ?? 90);
            lock (depo.Kilit)
                return Results.Json(depo.Kayitlar
                    .Where(k => k.KurumId == o.KurumId && !k.IptalEdildi && k.BelgeNo is not null
                                && k.BelgeGecerlilikSonu?.Date <= sinir)
                    .OrderBy(k => k.BelgeGecerlilikSonu)
                    .Select(k =>
                    {
                        var g = depo.Ogrenciler.First(x => x.Id == k.OgrenciId);
                        var kalan = (k.BelgeGecerlilikSonu!.Value.Date - bugun).Days;
                        return new YenilemeFirsatiDto(g.AdSoyad, g.Telefon, k.EgitimAdi, k.BelgeNo!,
                            k.BelgeGecerlilikSonu.Value, kalan, kalan < 0);
                    }).ToList());
        }).Izin("Raporlar.Sertifika");

        // Seçilen kurumun eğitimlerine yapılmış kayıtlar; durum (SertifikaDurumu) ve kayıt tarihi süzgeci isteğe bağlı.
        app.MapGet("/api/kayit/kurum-listesi", (Guid kurumId, SertifikaDurumu? durum, DateTime? baslangic, DateTime? bitis,
            HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            var icinde = Aralik(baslangic, bitis);
            lock (depo.Kilit)
                return Results.Json(depo.Kayitlar
                    .Where(k => k.KurumId == o.KurumId && !k.IptalEdildi && icinde(k.KayitTarihi)
                                && (durum is null || k.SertifikaDurumu == durum)
                                && depo.Egitimler.Any(e => e.Id == k.EgitimId && e.KatalogKurumuId == kurumId))
                    .Select(k => (k, g: depo.Ogrenciler.First(x => x.Id == k.OgrenciId)))
                    .OrderBy(x => x.k.KayitTarihi).ThenBy(x => x.g.AdSoyad)
                    .Select(x => new KurumListesiSatiri(x.g.AdSoyad, x.g.TcNo, x.g.Telefon, x.k.EgitimAdi,
                        x.k.KayitTarihi, x.k.SertifikaDurumu)).ToList());
        }).Izin("Raporlar.Sertifika");
    }

    /// <summary>Bitiş günü dahil: [başlangıç 00:00, bitiş+1 gün 00:00); boş uç açıktır.</summary>
    private static Func<DateTime, bool> Aralik(DateTime? baslangic, DateTime? bitis) =>
        t => (baslangic is null || t >= baslangic.Value.Date) && (bitis is null || t < bitis.Value.Date.AddDays(1));

    private static List<Basvuru> Basvurular(Depo depo, Oturum o, DateTime? baslangic, DateTime? bitis)
    {
        var icinde = Aralik(baslangic, bitis);
        lock (depo.Kilit)
            return depo.Basvurular.Where(b => b.KurumId == o.KurumId && icinde(b.OlusturmaTarihi)).ToList();
    }

    private static string? KurumAdi(Depo depo, Kayit k) =>
        depo.Egitimler.FirstOrDefault(e => e.Id == k.EgitimId) is { } e && depo.EgitimKurumAdi(e) is { Length: > 0 } ad
            ? ad : null;
}
