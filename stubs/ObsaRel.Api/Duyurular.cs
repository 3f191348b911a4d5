// Deneme sunucusu (stand-in): duyuruların yönetimi ve kullanıcının zil listesi.
using ObsaRel.Shared.Duyurular;

namespace ObsaRel.Api;

public class Duyuru
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid KurumId { get; set; }
    public string Baslik { get; set; } = "";
    public string Metin { get; set; } = "";
    public DuyuruTuru Tur { get; set; }
    public DateTime Olusturma { get; set; }
    public DateTime Baslangic { get; set; }
    public DateTime? Bitis { get; set; }
    public bool Aktif { get; set; }
    public Guid? HedefRolId { get; set; }
    public HashSet<Guid> Okuyanlar { get; } = [];

    public DuyuruDto Dto(Guid okuyan) =>
        new(Id, Baslik, Metin, Tur, Olusturma, Baslangic, Okuyanlar.Contains(okuyan));
}

public partial class Depo
{
    public List<Duyuru> Duyurular { get; } = [];
}

public class DuyuruUcNoktalari : IUcNoktaGrubu
{
    public void Esle(WebApplication app)
    {
        var yonetim = app.MapGroup("/api/duyurular/yonetim").Izin("Duyurular.Yonet");
        yonetim.MapGet("/", (HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
                return Results.Json(depo.Duyurular.Where(d => d.KurumId == o.KurumId)
                    .OrderByDescending(d => d.Olusturma).Select(d => d.Dto(o.KullaniciId)).ToList());
        });
        yonetim.MapPost("/", (DuyuruKaydetIstek istek, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            if (string.IsNullOrWhiteSpace(istek.Baslik) || string.IsNullOrWhiteSpace(istek.Icerik))
                return Yanit.Hata(400, "Duyuru başlığı ve metni gereklidir.");
            var duyuru = new Duyuru
            {
                KurumId = o.KurumId, Baslik = istek.Baslik.Trim(), Metin = istek.Icerik.Trim(), Tur = istek.Tur,
                Olusturma = DateTime.Now, Baslangic = istek.Baslangic, Bitis = istek.Bitis, Aktif = istek.Aktif,
                HedefRolId = istek.HedefRolId
            };
            lock (depo.Kilit) depo.Duyurular.Add(duyuru);
            depo.Denetle(o, "Kurum", "Ekle", "Duyuru: " + duyuru.Baslik);
            return Results.Json(duyuru.Dto(o.KullaniciId));
        });
        yonetim.MapDelete("/{id:guid}", (Guid id, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
            {
                var duyuru = depo.Duyurular.FirstOrDefault(d => d.Id == id && d.KurumId == o.KurumId);
                if (duyuru is null) return Yanit.Hata(404, "Duyuru bulunamadı.");
                depo.Duyurular.Remove(duyuru);
                depo.Denetle(o, "Kurum", "Sil", "Duyuru: " + duyuru.Baslik);
            }
            return Results.NoContent();
        });

        // Kullanıcının kendi listesi: başlamış, bitmemiş, herkese ya da kendi rolüne olan duyurular.
        app.MapGet("/api/duyurular/", (HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
                return Results.Json(Gorunenler(depo, o).Select(d => d.Dto(o.KullaniciId)).ToList());
        });
        app.MapPost("/api/duyurular/{id:guid}/okundu", (Guid id, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
            {
                var duyuru = Gorunenler(depo, o).FirstOrDefault(d => d.Id == id);
                if (duyuru is null) return Yanit.Hata(404, "Duyuru bulunamadı.");
                duyuru.Okuyanlar.Add(o.KullaniciId);
            }
            return Results.NoContent();
        });
        app.MapPost("/api/duyurular/okundu", (HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
                foreach (var d in Gorunenler(depo, o)) d.Okuyanlar.Add(o.KullaniciId);
            return Results.NoContent();
        });
    }

    private static IEnumerable<Duyuru> Gorunenler(Depo depo, Oturum o)
    {
        var simdi = DateTime.Now;
        return depo.Duyurular
            .Where(d => d.KurumId == o.KurumId && d.Aktif && d.Baslangic <= simdi
                        && (d.Bitis is null || d.Bitis.Value.Date >= simdi.Date)
                        && (d.HedefRolId is null || d.HedefRolId == o.RolId))
            .OrderByDescending(d => d.Baslangic).ToList();
    }
}
