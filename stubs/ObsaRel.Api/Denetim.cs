// Deneme sunucusu (stand-in): denetim günlüğü; satırları her uç nokta depo.Denetle ile yazar.
using ObsaRel.Shared.Dtos;

namespace ObsaRel.Api;

public class DenetimUcNoktalari : IUcNoktaGrubu
{
    public void Esle(WebApplication app)
    {
        // Satırlar yazıldıkça eklenir: ters sırada en yeni üstte, en çok limit satır; varlik verilirse yalnız o kayıt türü.
        app.MapGet("/api/denetim", (int? limit, string? varlik, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
                return Results.Json(depo.Denetimler
                    .Where(d => d.KurumId == o.KurumId && (string.IsNullOrEmpty(varlik) || d.Varlik == varlik))
                    .AsEnumerable().Reverse().Take(Math.Clamp(limit ?? 300, 1, 1000))
                    .Select(d => new DenetimSatiri(d.Zaman, d.Islem, d.Varlik, d.Kullanici, d.Ozet)).ToList());
        }).Izin("Denetim");
    }
}
