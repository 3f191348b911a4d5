// Deneme sunucusu (stand-in): kurumun şubeleri.
using ObsaRel.Shared.Dtos;

namespace ObsaRel.Api;

public class Sube
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid KurumId { get; set; }
    public string Ad { get; set; } = "";
    public string? Adres { get; set; }
    public string? Telefon { get; set; }

    public SubeDto Dto() => new(Id, Ad, Adres, Telefon);
}

public partial class Depo
{
    public List<Sube> Subeler { get; set; } = [];
}

public class SubeUcNoktalari : IUcNoktaGrubu
{
    public void Esle(WebApplication app)
    {
        app.MapGet("/api/katalog/subeler", (HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
                return Results.Json(depo.Subeler.Where(s => s.KurumId == o.KurumId).OrderBy(s => s.Ad).Select(s => s.Dto()).ToList());
        });

        var yazma = app.MapGroup("/api/katalog/subeler").Izin("Ayarlar.KurumOzellestir");
        yazma.MapPost("/", (SubeKaydetIstek istek, HttpContext ctx, Depo depo) =>
            Kaydet(depo, ctx.Oturum(), new Sube { KurumId = ctx.Oturum().KurumId }, istek, "Ekle"));
        yazma.MapPut("/{id:guid}", (Guid id, SubeKaydetIstek istek, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            Sube? sube;
            lock (depo.Kilit) sube = depo.Subeler.FirstOrDefault(s => s.Id == id && s.KurumId == o.KurumId);
            return sube is null ? Yanit.Hata(404, "Şube bulunamadı.") : Kaydet(depo, o, sube, istek, "Guncelle");
        });
        yazma.MapDelete("/{id:guid}", (Guid id, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
            {
                var sube = depo.Subeler.FirstOrDefault(s => s.Id == id && s.KurumId == o.KurumId);
                if (sube is null) return Yanit.Hata(404, "Şube bulunamadı.");
                depo.Subeler.Remove(sube);
                // Silinen şubedeki kullanıcılar şubesiz kalır.
                foreach (var k in depo.Kullanicilar.Where(k => k.SubeId == id)) k.SubeId = null;
                depo.Denetle(o, "Sube", "Sil", sube.Ad);
            }
            return Results.NoContent();
        });
    }

    private static IResult Kaydet(Depo depo, Oturum o, Sube sube, SubeKaydetIstek istek, string islem)
    {
        if (string.IsNullOrWhiteSpace(istek.Ad)) return Yanit.Hata(400, "Şube adı gereklidir.");
        lock (depo.Kilit)
        {
            sube.Ad = istek.Ad.Trim();
            sube.Adres = istek.Adres;
            sube.Telefon = istek.Telefon;
            if (islem == "Ekle") depo.Subeler.Add(sube);
            depo.Denetle(o, "Sube", islem, sube.Ad);
            return Results.Json(sube.Dto());
        }
    }
}
