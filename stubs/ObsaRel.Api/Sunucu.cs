// Kurum sunucusunun yerine geçen deneme sunucusu (stand-in): veriler bellekte, ilk veri seed.json'dan.
using Microsoft.AspNetCore.Authorization;

namespace ObsaRel.Api;

/// <summary>Bir alanın uç noktalarını kaydeder; Sunucu hepsini bulup çağırır.</summary>
public interface IUcNoktaGrubu
{
    void Esle(WebApplication app);
}

public static class Sunucu
{
    public const string VarsayilanAdres = "http://127.0.0.1:5080";

    /// <summary>Uygulamayı kurar; "--urls" ve "--Token:ErisimSuresiSaniye" gibi ayarlar args ile verilir.</summary>
    public static WebApplication Olustur(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory
        });
        if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls(VarsayilanAdres);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var depo = Depo.Yukle(Path.Combine(AppContext.BaseDirectory, "seed.json"));
        depo.ErisimSuresi = TimeSpan.FromSeconds(builder.Configuration.GetValue("Token:ErisimSuresiSaniye", 900));
        builder.Services.AddSingleton(depo);
        builder.Services.AddSignalR();

        var app = builder.Build();
        app.UseWebSockets();
        app.UseRouting();
        app.Use(KimlikDenetimi);
        foreach (var tur in typeof(Sunucu).Assembly.GetTypes()
                     .Where(t => typeof(IUcNoktaGrubu).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract))
            ((IUcNoktaGrubu)Activator.CreateInstance(tur)!).Esle(app);
        app.MapHub<BildirimHub>("/hubs/bildirim");
        return app;
    }

    /// <summary>
    /// /api ve /hubs altındaki her istek geçerli bir erişim belirteci ister (hub için access_token
    /// sorgu parametresi de olur); AllowAnonymous işaretli uç noktalar hariç.
    /// </summary>
    private static async Task KimlikDenetimi(HttpContext ctx, RequestDelegate sonraki)
    {
        var yol = ctx.Request.Path;
        var korunan = yol.StartsWithSegments("/api") || yol.StartsWithSegments("/hubs");
        if (!korunan || ctx.GetEndpoint()?.Metadata.GetMetadata<IAllowAnonymous>() is not null)
        {
            await sonraki(ctx);
            return;
        }
        var baslik = ctx.Request.Headers.Authorization.ToString();
        string? belirtec = baslik.StartsWith("Bearer ") ? baslik["Bearer ".Length..].Trim() : null;
        if (belirtec is null && yol.StartsWithSegments("/hubs")) belirtec = ctx.Request.Query["access_token"];
        var oturum = ctx.RequestServices.GetRequiredService<Depo>().OturumBul(belirtec);
        if (oturum is null)
        {
            await Yanit.Hata(401, "Oturum süresi doldu; yeniden giriş yapın.").ExecuteAsync(ctx);
            return;
        }
        ctx.Items[nameof(Oturum)] = oturum;
        await sonraki(ctx);
    }
}

/// <summary>Uç noktaların ortak yanıt ve izin yardımcıları.</summary>
public static class Yanit
{
    public static IResult Hata(int kod, string mesaj) => Results.Json(new { hata = mesaj }, statusCode: kod);
    public static IResult Tamam() => Results.Json(new { tamam = true });

    /// <summary>Boş ya da yalnız boşluk olan metin null olur; dolu olan kırpılır.</summary>
    public static string? Bosa(string? metin) => string.IsNullOrWhiteSpace(metin) ? null : metin.Trim();

    public static Oturum Oturum(this HttpContext ctx) => (Oturum)ctx.Items[nameof(Api.Oturum)]!;

    /// <summary>Oturumdaki izin anahtarlarından hiçbiri verilen anahtarla başlamıyorsa 403.</summary>
    public static TBuilder Izin<TBuilder>(this TBuilder uc, string anahtar) where TBuilder : IEndpointConventionBuilder =>
        uc.AddEndpointFilter(async (baglam, sonraki) =>
            baglam.HttpContext.Oturum().Izinler.Any(i => i.StartsWith(anahtar))
                ? await sonraki(baglam)
                : Hata(403, "Bu işlem için yetkiniz yok."));
}
