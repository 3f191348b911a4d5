// Deneme sunucusu (stand-in): taksit planı, ödeme sözü, tahsilat, borç takibi ve günlük kasa.
using ObsaRel.Shared.Kayit;

namespace ObsaRel.Api;

public class OdemeUcNoktalari : IUcNoktaGrubu
{
    public static string YontemAdi(OdemeYontemi y) => y switch
    {
        OdemeYontemi.Havale => "Havale/EFT",
        OdemeYontemi.KrediKarti => "Kredi kartı",
        _ => "Nakit"
    };

    public void Esle(WebApplication app)
    {
        var odeme = app.MapGroup("/api/odeme");
        odeme.MapGet("/kayitlar/{kayitId:guid}/plan", (Guid kayitId, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
            {
                var k = KayitUcNoktalari.KayitBul(depo, o, kayitId);
                if (k is null) return Yanit.Hata(404, "Kayıt bulunamadı.");
                var taksitler = depo.Taksitler.Where(t => t.KayitId == k.Id && !t.Kapali).OrderBy(t => t.VadeTarihi)
                    .Select(t => new TaksitDto(t.Id, t.VadeTarihi, t.SozTarihi, t.OdenenTutar, t.Tutar)).ToList();
                var odemeler = depo.Odemeler.Where(x => x.KayitId == k.Id).OrderByDescending(x => x.Tarih)
                    .Select(x => new OdemeKaydiDto(x.Tarih, x.Tutar,
                        x.Aciklama + (x.MakbuzNo is null ? "" : " · Makbuz " + x.MakbuzNo),
                        $"{YontemAdi(x.Yontem)} · {x.KullaniciAdi}")).ToList();
                return Results.Json(new OdemePlaniDto(taksitler, odemeler));
            }
        }).Izin("Ogrenciler");

        odeme.MapPut("/taksitler/{taksitId:guid}/soz", (Guid taksitId, SozIstek istek, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
            {
                var t = depo.Taksitler.FirstOrDefault(t => t.Id == taksitId);
                var k = t is null ? null : KayitUcNoktalari.KayitBul(depo, o, t.KayitId);
                if (t is null || k is null) return Yanit.Hata(404, "Taksit bulunamadı.");
                // İstemci tarihi UTC gönderir; kurumun takvim günü olarak saklanır.
                t.SozTarihi = istek.SozTarihi?.ToLocalTime().Date;
                depo.Denetle(o, "Taksit", "Guncelle", $"{k.EgitimAdi} · taksit {t.Sira} · söz {t.SozTarihi:dd.MM.yyyy}");
            }
            return Yanit.Tamam();
        }).Izin("Odemeler.TahsilatGir");

        odeme.MapPost("/tahsilat", (TahsilatIstek istek, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            if (istek.Tutar <= 0) return Yanit.Hata(400, "Geçerli bir tutar girin.");
            var makbuz = Yanit.Bosa(istek.MakbuzNo);
            lock (depo.Kilit)
            {
                var k = KayitUcNoktalari.KayitBul(depo, o, istek.KayitId);
                if (k is null) return Yanit.Hata(404, "Kayıt bulunamadı.");
                if (k.IptalEdildi) return Yanit.Hata(400, "İptal edilmiş kayda tahsilat girilemez.");
                var acik = depo.Taksitler.Where(t => t.KayitId == k.Id && t.Kalan > 0).OrderBy(t => t.VadeTarihi).ToList();
                if (istek.TaksitId is { } secilen)
                {
                    var t = acik.FirstOrDefault(t => t.Id == secilen);
                    if (t is null) return Yanit.Hata(400, "Seçilen taksit bu kaydın açık taksitlerinden değil.");
                    acik.Remove(t);
                    acik.Insert(0, t);
                }
                var kalan = acik.Sum(t => t.Kalan);
                if (istek.Tutar > kalan) return Yanit.Hata(400, $"Tutar kalan borcu ({kalan:N2} ₺) aşıyor.");
                // Tutar sırayla taksitlere düşülür; artan bir sonrakine geçer.
                var dagitilacak = istek.Tutar;
                var siralar = new List<int>();
                foreach (var t in acik.TakeWhile(_ => dagitilacak > 0))
                {
                    var pay = Math.Min(dagitilacak, t.Kalan);
                    t.OdenenTutar += pay;
                    dagitilacak -= pay;
                    siralar.Add(t.Sira);
                }
                var toplam = depo.Taksitler.Count(t => t.KayitId == k.Id);
                var aciklama = $"Taksit {string.Join(", ", siralar.Order())}/{toplam}"
                               + (string.IsNullOrWhiteSpace(istek.Aciklama) ? "" : " · " + istek.Aciklama.Trim());
                var yeni = depo.OdemeEkle(k, istek.Tutar, istek.Yontem, makbuz, aciklama, o);
                return Results.Json(new { kalan = depo.KayitKalan(k), makbuzNo = yeni.MakbuzNo });
            }
        }).Izin("Odemeler.TahsilatGir");

        odeme.MapGet("/borclar", (HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            var bugun = DateTime.Today;
            lock (depo.Kilit)
                return Results.Json((
                    from t in depo.Taksitler
                    where t.Kalan > 0 && t.VadeTarihi.Date <= bugun.AddDays(7)
                    join k in depo.Kayitlar on t.KayitId equals k.Id
                    where k.KurumId == o.KurumId && !k.IptalEdildi
                    join g in depo.Ogrenciler on k.OgrenciId equals g.Id
                    orderby t.VadeTarihi
                    select new BorcSatiriDto(g.AdSoyad, g.Telefon,
                        $"{k.EgitimAdi} · Taksit {t.Sira}/{depo.Taksitler.Count(x => x.KayitId == k.Id)}",
                        t.Tutar, t.Kalan, t.VadeTarihi, t.SozTarihi, t.VadeTarihi.Date < bugun)).ToList());
        }).Izin("Odemeler");

        odeme.MapGet("/kasa", (HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
                return Results.Json((
                    from x in depo.Odemeler
                    where x.KurumId == o.KurumId && x.Tarih.Date == DateTime.Today
                    join k in depo.Kayitlar on x.KayitId equals k.Id
                    join g in depo.Ogrenciler on k.OgrenciId equals g.Id
                    orderby x.Tarih descending
                    select new KasaSatiriDto(x.Tarih, x.Tutar, g.AdSoyad,
                        $"{k.EgitimAdi} · {x.Aciklama}" + (x.MakbuzNo is null ? "" : " · " + x.MakbuzNo),
                        YontemAdi(x.Yontem), x.KullaniciAdi)).ToList());
        }).Izin("Odemeler");
    }
}
