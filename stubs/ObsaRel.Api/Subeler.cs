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
    }
}
