// Deneme sunucusu (stand-in): öğrenci ve başvuru kartlarının kurumca tanımlanan ek alanları ve değerleri.
using System.Globalization;
using ObsaRel.Shared.OzelAlan;

namespace ObsaRel.Api;

public class OzelAlanTanimi
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid KurumId { get; set; }
    public string Varlik { get; set; } = "";
    public string Ad { get; set; } = "";
    public OzelAlanTipi Tip { get; set; }
    public bool Zorunlu { get; set; }
    public int Sira { get; set; }
    public List<string> Secenekler { get; set; } = [];
    /// <summary>Kaldırılan tanım listeden çıkar; girilmiş değerleri saklanır.</summary>
    public bool Aktif { get; set; } = true;
}

public class OzelAlanDegeri
{
    public Guid TanimId { get; set; }
    public Guid VarlikId { get; set; }
    public string Deger { get; set; } = "";
}

public partial class Depo
{
    public List<OzelAlanTanimi> OzelAlanTanimlari { get; set; } = [];
    public List<OzelAlanDegeri> OzelAlanDegerleri { get; set; } = [];

    /// <summary>Birleştirmede çift kartın değerleri, hedefte boş olan alanlara taşınır.</summary>
    public void OzelAlanDegerleriniTasi(string varlik, Guid kaynakId, Guid hedefId)
    {
        lock (Kilit)
            foreach (var d in OzelAlanDegerleri.Where(d => d.VarlikId == kaynakId).ToList())
            {
                if (OzelAlanDegerleri.Any(h => h.VarlikId == hedefId && h.TanimId == d.TanimId))
                    OzelAlanDegerleri.Remove(d);
                else d.VarlikId = hedefId;
            }
    }
}

public class OzelAlanUcNoktalari : IUcNoktaGrubu
{
    /// <summary>Değerleri okuma ve yazma izni (ön ek), varlık türüne göre.</summary>
    private static readonly Dictionary<string, (string Oku, string Yaz)> Varliklar = new()
    {
        ["Ogrenci"] = ("Ogrenciler", "Ogrenciler.Duzenle"),
        ["Basvuru"] = ("Basvurular", "Basvurular")
    };

    public void Esle(WebApplication app)
    {
        var tanimlar = app.MapGroup("/api/ozel-alanlar/tanimlar");
        tanimlar.MapGet("/", (string? varlik, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
                return Results.Json(Aktifler(depo, o, varlik).Select(t => new OzelAlanTanimDto(t.Id, t.Ad, t.Tip, t.Zorunlu)).ToList());
        }).Izin("Ayarlar");

        tanimlar.MapPost("/", (OzelAlanKaydetIstek istek, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            if (!Varliklar.ContainsKey(istek.Varlik ?? "")) return Yanit.Hata(400, "Alan öğrenci ya da başvuru kartı için tanımlanır.");
            if (string.IsNullOrWhiteSpace(istek.Ad)) return Yanit.Hata(400, "Alan adı gereklidir.");
            if (!Enum.IsDefined(istek.Tip)) return Yanit.Hata(400, "Geçersiz alan tipi.");
            var secenekler = (istek.Secenekler ?? []).Select(s => s.Trim()).Where(s => s.Length > 0).Distinct().ToList();
            if (istek.Tip == OzelAlanTipi.Secim && secenekler.Count == 0)
                return Yanit.Hata(400, "Seçim listesi için en az bir seçenek girin.");
            lock (depo.Kilit)
            {
                var ad = istek.Ad.Trim();
                if (Aktifler(depo, o, istek.Varlik).Any(t => string.Equals(t.Ad, ad, StringComparison.CurrentCultureIgnoreCase)))
                    return Yanit.Hata(409, "Bu kartta aynı adlı bir alan var.");
                var tanim = new OzelAlanTanimi
                {
                    KurumId = o.KurumId, Varlik = istek.Varlik!, Ad = ad, Tip = istek.Tip, Zorunlu = istek.Zorunlu,
                    Sira = istek.Sira, Secenekler = istek.Tip == OzelAlanTipi.Secim ? secenekler : []
                };
                depo.OzelAlanTanimlari.Add(tanim);
                depo.Denetle(o, "Kurum", "Ekle", $"Özel alan: {tanim.Varlik} · {tanim.Ad}");
                return Results.Json(new OzelAlanTanimDto(tanim.Id, tanim.Ad, tanim.Tip, tanim.Zorunlu));
            }
        }).Izin("Ayarlar.KurumOzellestir");

        tanimlar.MapDelete("/{id:guid}", (Guid id, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
            {
                var tanim = Aktifler(depo, o, null).FirstOrDefault(t => t.Id == id);
                if (tanim is null) return Yanit.Hata(404, "Alan bulunamadı.");
                tanim.Aktif = false;
                depo.Denetle(o, "Kurum", "Sil", $"Özel alan: {tanim.Varlik} · {tanim.Ad}");
            }
            return Results.NoContent();
        }).Izin("Ayarlar.KurumOzellestir");

        var degerler = app.MapGroup("/api/ozel-alanlar/degerler/{varlik}/{id:guid}");
        degerler.MapGet("/", (string varlik, Guid id, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            if (ErisimHatasi(depo, o, varlik, id, yaz: false) is { } hata) return hata;
            lock (depo.Kilit)
                return Results.Json(Aktifler(depo, o, varlik).Select(t => new OzelAlanDegerDto(t.Id, t.Ad, t.Tip, t.Zorunlu,
                    t.Secenekler, depo.OzelAlanDegerleri.FirstOrDefault(d => d.TanimId == t.Id && d.VarlikId == id)?.Deger)).ToList());
        });

        degerler.MapPut("/", (string varlik, Guid id, OzelAlanDegerKaydetIstek istek, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            if (ErisimHatasi(depo, o, varlik, id, yaz: true) is { } hata) return hata;
            lock (depo.Kilit)
            {
                var gelen = istek.Degerler.GroupBy(d => d.TanimId).ToDictionary(g => g.Key, g => g.Last().Deger?.Trim());
                var yeni = new Dictionary<Guid, string?>();
                var bos = new List<string>();
                foreach (var t in Aktifler(depo, o, varlik))
                {
                    var deger = gelen.TryGetValue(t.Id, out var d)
                        ? (string.IsNullOrEmpty(d) ? null : d)
                        : depo.OzelAlanDegerleri.FirstOrDefault(x => x.TanimId == t.Id && x.VarlikId == id)?.Deger;
                    if (deger is null) { if (t.Zorunlu) bos.Add(t.Ad); }
                    else if (!Gecerli(t, deger)) return Yanit.Hata(400, $"\"{t.Ad}\" alanının değeri geçersiz.");
                    if (gelen.ContainsKey(t.Id)) yeni[t.Id] = deger;
                }
                if (bos.Count > 0) return Yanit.Hata(400, "Zorunlu alanlar boş: " + string.Join(", ", bos));
                foreach (var (tanimId, deger) in yeni)
                {
                    depo.OzelAlanDegerleri.RemoveAll(x => x.TanimId == tanimId && x.VarlikId == id);
                    if (deger is not null) depo.OzelAlanDegerleri.Add(new OzelAlanDegeri { TanimId = tanimId, VarlikId = id, Deger = deger });
                }
                depo.Denetle(o, varlik, "Guncelle", $"Ek bilgiler · {yeni.Count} alan");
            }
            return Yanit.Tamam();
        });
    }

    private static IEnumerable<OzelAlanTanimi> Aktifler(Depo depo, Oturum o, string? varlik) =>
        depo.OzelAlanTanimlari.Where(t => t.KurumId == o.KurumId && t.Aktif && (varlik is null || t.Varlik == varlik))
            .OrderBy(t => t.Sira).ThenBy(t => t.Ad);

    /// <summary>Varlık türü, izin ve kaydın bu kurumda olması; uygunsa null.</summary>
    private static IResult? ErisimHatasi(Depo depo, Oturum o, string varlik, Guid id, bool yaz)
    {
        if (!Varliklar.TryGetValue(varlik, out var izin)) return Yanit.Hata(404, "Kayıt bulunamadı.");
        if (!o.Izinler.Any(i => i.StartsWith(yaz ? izin.Yaz : izin.Oku))) return Yanit.Hata(403, "Bu işlem için yetkiniz yok.");
        lock (depo.Kilit)
            if (varlik == "Ogrenci" && !depo.Ogrenciler.Any(g => g.Id == id && g.KurumId == o.KurumId && !g.Arsivde))
                return Yanit.Hata(404, "Öğrenci bulunamadı.");
        if (varlik == "Basvuru" && depo.BasvuruBul(o.KurumId, id) is null) return Yanit.Hata(404, "Başvuru bulunamadı.");
        return null;
    }

    /// <summary>Biçim: tarih yyyy-MM-dd, evet/hayır "Evet"/"Hayır", seçim seçeneklerden biri, sayı sayı.</summary>
    private static bool Gecerli(OzelAlanTanimi t, string deger) => t.Tip switch
    {
        OzelAlanTipi.Tarih => DateTime.TryParseExact(deger, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _),
        OzelAlanTipi.Mantik => deger is "Evet" or "Hayır",
        OzelAlanTipi.Secim => t.Secenekler.Contains(deger),
        OzelAlanTipi.Sayi => decimal.TryParse(deger, NumberStyles.Number, CultureInfo.InvariantCulture, out _)
                             || decimal.TryParse(deger, NumberStyles.Number, new CultureInfo("tr-TR"), out _),
        _ => true
    };
}
