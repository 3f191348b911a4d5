// Deneme sunucusu (stand-in): kurumun düzenlenebilir listeleri (vazgeçme nedenleri, belge türleri, pozisyonlar).
using ObsaRel.Shared.Listeler;

namespace ObsaRel.Api;

public class ListeOgesi
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid KurumId { get; set; }
    public string Liste { get; set; } = "";
    public string Deger { get; set; } = "";
    public int Sira { get; set; }
    public bool Aktif { get; set; } = true;

    public ListeOgesiDto Dto() => new(Id, Liste, Deger, Sira, Aktif);
}

public partial class Depo
{
    public List<ListeOgesi> ListeOgeleri { get; set; } = [];
}

public class ListeUcNoktalari : IUcNoktaGrubu
{
    public void Esle(WebApplication app)
    {
        // liste: hangi liste; tumu=true pasif öğeleri de getirir (ayarlar ekranı).
        app.MapGet("/api/listeler", (string? liste, bool? tumu, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
                return Results.Json(depo.ListeOgeleri
                    .Where(l => l.KurumId == o.KurumId && (liste is null || l.Liste == liste) && (tumu == true || l.Aktif))
                    .OrderBy(l => l.Sira).ThenBy(l => l.Deger).Select(l => l.Dto()).ToList());
        });

        var yazma = app.MapGroup("/api/listeler").Izin("Ayarlar.KurumOzellestir");
        yazma.MapPost("/", (ListeOgeKaydetIstek istek, HttpContext ctx, Depo depo) =>
            Kaydet(depo, ctx.Oturum(), new ListeOgesi { KurumId = ctx.Oturum().KurumId }, istek, true));
        yazma.MapPut("/{id:guid}", (Guid id, ListeOgeKaydetIstek istek, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            ListeOgesi? oge;
            lock (depo.Kilit) oge = depo.ListeOgeleri.FirstOrDefault(l => l.Id == id && l.KurumId == o.KurumId);
            return oge is null ? Yanit.Hata(404, "Liste öğesi bulunamadı.") : Kaydet(depo, o, oge, istek, false);
        });
        // Bir arama kaydında kullanılan neden silinmez, pasife alınır: geçmiş kayıtlarda görünmeye devam eder.
        yazma.MapDelete("/{id:guid}", (Guid id, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
            {
                var oge = depo.ListeOgeleri.FirstOrDefault(l => l.Id == id && l.KurumId == o.KurumId);
                if (oge is null) return Yanit.Hata(404, "Liste öğesi bulunamadı.");
                if (depo.Basvurular.Any(b => b.Aramalar.Any(a => a.VazgecmeNedeniId == id))) oge.Aktif = false;
                else depo.ListeOgeleri.Remove(oge);
                depo.Denetle(o, "Kurum", "Sil", $"Liste: {oge.Liste} · {oge.Deger}");
            }
            return Results.NoContent();
        });
    }

    private static IResult Kaydet(Depo depo, Oturum o, ListeOgesi oge, ListeOgeKaydetIstek istek, bool yeni)
    {
        if (string.IsNullOrWhiteSpace(istek.Liste)) return Yanit.Hata(400, "Liste seçin.");
        if (string.IsNullOrWhiteSpace(istek.Deger)) return Yanit.Hata(400, "Değer gereklidir.");
        var deger = istek.Deger.Trim();
        lock (depo.Kilit)
        {
            if (depo.ListeOgeleri.Any(l => l.KurumId == o.KurumId && l.Liste == istek.Liste && l.Id != oge.Id && l.Deger == deger))
                return Yanit.Hata(400, "Bu değer listede zaten var.");
            oge.Liste = istek.Liste;
            oge.Deger = deger;
            oge.Sira = istek.Sira;
            oge.Aktif = istek.Aktif;
            if (yeni) depo.ListeOgeleri.Add(oge);
            depo.Denetle(o, "Kurum", yeni ? "Ekle" : "Guncelle", $"Liste: {oge.Liste} · {oge.Deger}");
            return Results.Json(oge.Dto());
        }
    }
}
