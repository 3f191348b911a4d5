// Deneme sunucusu (stand-in): katalog — ortak (sertifikalandıran) kurumlar, eğitimler ve fiyat geçmişi.
using ObsaRel.Shared.Dtos;

namespace ObsaRel.Api;

/// <summary>Katalogdaki ortak kurum; KurumId, kaydın ait olduğu kiracı kurumdur.</summary>
public class KatalogKurumu
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid KurumId { get; set; }
    public string Ad { get; set; } = "";
    public string? Birim { get; set; }
    public string? Telefon { get; set; }
    public string? Eposta { get; set; }
    public string? Notlar { get; set; }

    public KurumDto Dto() => new(Id, Ad, Birim, Telefon, Eposta, Notlar);
}

/// <summary>Fiyat geçmişinin bir satırı; eski satırlar silinmez.</summary>
public class EgitimFiyat
{
    public decimal EgitimUcreti { get; set; }
    public decimal BelgeUcreti { get; set; }
    public DateTime GecerliBaslangic { get; set; }
}

/// <summary>Eğitim: KurumId kiracı kurum, KatalogKurumuId eğitimin ortak kurumu.</summary>
public class Egitim
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid KurumId { get; set; }
    public Guid KatalogKurumuId { get; set; }
    public string Ad { get; set; } = "";
    public string? Kategori { get; set; }
    public int? SureSaat { get; set; }
    public int? SureAy { get; set; }
    public bool Aktif { get; set; } = true;
    public List<EgitimFiyat> Fiyatlar { get; set; } = [];

    /// <summary>Başlangıcı gelmiş en son fiyat; fiyat girilmemişse null.</summary>
    public EgitimFiyat? GuncelFiyat =>
        Fiyatlar.Where(f => f.GecerliBaslangic <= DateTime.Now).OrderBy(f => f.GecerliBaslangic).LastOrDefault();
}

public partial class Depo
{
    public List<KatalogKurumu> KatalogKurumlari { get; set; } = [];
    public List<Egitim> Egitimler { get; set; } = [];

    /// <summary>Kiracının eğitimi (başka kurumun kaydı null).</summary>
    public Egitim? EgitimBul(Guid kurumId, Guid id)
    {
        lock (Kilit) return Egitimler.FirstOrDefault(e => e.Id == id && e.KurumId == kurumId);
    }

    /// <summary>Eğitimin ortak kurumunun adı.</summary>
    public string EgitimKurumAdi(Egitim egitim)
    {
        lock (Kilit) return KatalogKurumlari.FirstOrDefault(k => k.Id == egitim.KatalogKurumuId)?.Ad ?? "";
    }

    public EgitimDto EgitimDto(Egitim e) => new(e.Id, e.Ad, e.KatalogKurumuId, EgitimKurumAdi(e), e.Kategori,
        e.SureSaat, e.SureAy, e.Aktif, e.GuncelFiyat is { } f ? new FiyatDto(f.EgitimUcreti, f.BelgeUcreti) : null);
}

public class KatalogUcNoktalari : IUcNoktaGrubu
{
    public void Esle(WebApplication app)
    {
        // Okumalar oturum açmış her kullanıcıya açık; yazmalar Katalog.Duzenle ister.
        app.MapGet("/api/katalog/kurumlar", (HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
                return Results.Json(depo.KatalogKurumlari.Where(k => k.KurumId == o.KurumId).OrderBy(k => k.Ad)
                    .Select(k => k.Dto()).ToList());
        });
        app.MapGet("/api/katalog/egitimler", (bool? sadeceAktif, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
                return Results.Json(depo.Egitimler.Where(e => e.KurumId == o.KurumId && (sadeceAktif != true || e.Aktif))
                    .OrderBy(e => e.Ad).Select(depo.EgitimDto).ToList());
        });

        var kurumlar = app.MapGroup("/api/katalog/kurumlar").Izin("Katalog.Duzenle");
        kurumlar.MapPost("/", (KurumKaydetIstek istek, HttpContext ctx, Depo depo) =>
            KurumKaydet(depo, ctx.Oturum(), new KatalogKurumu { KurumId = ctx.Oturum().KurumId }, istek, "Ekle"));
        kurumlar.MapPut("/{id:guid}", (Guid id, KurumKaydetIstek istek, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            KatalogKurumu? kurum;
            lock (depo.Kilit) kurum = depo.KatalogKurumlari.FirstOrDefault(k => k.Id == id && k.KurumId == o.KurumId);
            return kurum is null ? Yanit.Hata(404, "Kurum bulunamadı.") : KurumKaydet(depo, o, kurum, istek, "Guncelle");
        });
        kurumlar.MapDelete("/{id:guid}", (Guid id, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
            {
                var kurum = depo.KatalogKurumlari.FirstOrDefault(k => k.Id == id && k.KurumId == o.KurumId);
                if (kurum is null) return Yanit.Hata(404, "Kurum bulunamadı.");
                if (depo.Egitimler.Any(e => e.KatalogKurumuId == id))
                    return Yanit.Hata(400, "Bu kuruma bağlı eğitimler var; önce onları silin.");
                depo.KatalogKurumlari.Remove(kurum);
                depo.Denetle(o, "Kurum", "Sil", kurum.Ad);
            }
            return Results.NoContent();
        });

        var egitimler = app.MapGroup("/api/katalog/egitimler").Izin("Katalog.Duzenle");
        egitimler.MapPost("/", (EgitimKaydetIstek istek, HttpContext ctx, Depo depo) =>
            EgitimKaydet(depo, ctx.Oturum(), new Egitim { KurumId = ctx.Oturum().KurumId }, istek, "Ekle"));
        egitimler.MapPut("/{id:guid}", (Guid id, EgitimKaydetIstek istek, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            var egitim = depo.EgitimBul(o.KurumId, id);
            return egitim is null ? Yanit.Hata(404, "Eğitim bulunamadı.") : EgitimKaydet(depo, o, egitim, istek, "Guncelle");
        });
        egitimler.MapDelete("/{id:guid}", (Guid id, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
            {
                var egitim = depo.EgitimBul(o.KurumId, id);
                if (egitim is null) return Yanit.Hata(404, "Eğitim bulunamadı.");
                depo.Egitimler.Remove(egitim);
                depo.Denetle(o, "Egitim", "Sil", egitim.Ad);
            }
            return Results.NoContent();
        });
    }

    private static IResult KurumKaydet(Depo depo, Oturum o, KatalogKurumu kurum, KurumKaydetIstek istek, string islem)
    {
        if (string.IsNullOrWhiteSpace(istek.Ad)) return Yanit.Hata(400, "Kurum adı gereklidir.");
        lock (depo.Kilit)
        {
            kurum.Ad = istek.Ad.Trim();
            kurum.Birim = istek.Birim;
            kurum.Telefon = istek.Telefon;
            kurum.Eposta = istek.Eposta;
            kurum.Notlar = istek.Notlar;
            if (islem == "Ekle") depo.KatalogKurumlari.Add(kurum);
            depo.Denetle(o, "Kurum", islem, kurum.Ad);
            return Results.Json(kurum.Dto());
        }
    }

    private static IResult EgitimKaydet(Depo depo, Oturum o, Egitim egitim, EgitimKaydetIstek istek, string islem)
    {
        if (string.IsNullOrWhiteSpace(istek.Ad)) return Yanit.Hata(400, "Eğitim adı gereklidir.");
        var ad = istek.Ad.Trim();
        lock (depo.Kilit)
        {
            if (!depo.KatalogKurumlari.Any(k => k.Id == istek.KurumId && k.KurumId == o.KurumId))
                return Yanit.Hata(400, "Eğitimin kurumunu seçin.");
            // Aktarım eğitimi adıyla eşleştirir: ad kurum içinde tekildir.
            if (depo.Egitimler.Any(e => e.KurumId == o.KurumId && e.Id != egitim.Id && e.Ad == ad))
                return Yanit.Hata(400, "Bu adla bir eğitim zaten var.");
            egitim.Ad = ad;
            egitim.KatalogKurumuId = istek.KurumId;
            egitim.Kategori = Yanit.Bosa(istek.Kategori);
            egitim.SureSaat = istek.SureSaat;
            egitim.SureAy = istek.SureAy;
            egitim.Aktif = istek.Aktif;
            if (islem == "Ekle") depo.Egitimler.Add(egitim);
            depo.Denetle(o, "Egitim", islem, ad);

            // Değişen ücret yeni bir fiyat satırıdır; belge ücreti boşsa sıfır sayılır.
            var guncel = egitim.GuncelFiyat;
            if (istek.EgitimUcreti is { } ucret
                && (guncel is null || guncel.EgitimUcreti != ucret || guncel.BelgeUcreti != (istek.BelgeUcreti ?? 0)))
            {
                egitim.Fiyatlar.Add(new EgitimFiyat
                    { EgitimUcreti = ucret, BelgeUcreti = istek.BelgeUcreti ?? 0, GecerliBaslangic = DateTime.Now });
                depo.Denetle(o, "EgitimFiyat", "Ekle", $"{ad}: {ucret:N2} / belge {istek.BelgeUcreti ?? 0:N2}");
            }
            return Results.Json(depo.EgitimDto(egitim));
        }
    }
}
