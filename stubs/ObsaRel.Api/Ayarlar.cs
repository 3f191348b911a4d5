// Deneme sunucusu (stand-in): kurum ayarları ve logosu.
namespace ObsaRel.Api;

public partial class Kurum
{
    public byte[]? Logo { get; set; }
    public string? LogoTuru { get; set; }
}

public class AyarUcNoktalari : IUcNoktaGrubu
{
    public void Esle(WebApplication app)
    {
        app.MapGet("/api/ayarlar/kurum/logo", (HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
            {
                var kurum = depo.Kurumlar.First(k => k.Id == o.KurumId);
                return kurum.Logo is null
                    ? Yanit.Hata(404, "Kurumun logosu yok.")
                    : Results.Bytes(kurum.Logo, kurum.LogoTuru ?? "image/png");
            }
        });
    }
}
