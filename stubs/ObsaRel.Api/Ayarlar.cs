// Deneme sunucusu (stand-in): kurum ayarları ve logosu.
using ObsaRel.Shared.Platform;

namespace ObsaRel.Api;

public partial class Kurum
{
    public byte[]? Logo { get; set; }
    public string? LogoTuru { get; set; }
    /// <summary>Boşsa kayıtlı ad kullanılır.</summary>
    public string? GorunenAd { get; set; }
    public string? KvkkMetni { get; set; }

    public KurumOzellestirmeDto Ozellestirme() =>
        new(GorunenAd, VurguRenk, MakbuzOnEk, IadeKesintiYuzde, KvkkMetni, Logo is not null);
}

public class AyarUcNoktalari : IUcNoktaGrubu
{
    private const int LogoSiniri = 2 * 1024 * 1024;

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

        var ayar = app.MapGroup("/api/ayarlar/kurum").Izin("Ayarlar.KurumOzellestir");
        ayar.MapGet("/", (HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit) return Results.Json(depo.Kurumlar.First(k => k.Id == o.KurumId).Ozellestirme());
        });

        // LogoVar yok sayılır: logo yalnız kendi uç noktalarıyla değişir.
        ayar.MapPut("/", (KurumOzellestirmeDto istek, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            if (istek.IadeKesintiYuzde is < 0 or > 100) return Yanit.Hata(400, "İade kesintisi 0-100 arası bir sayı olmalıdır.");
            lock (depo.Kilit)
            {
                var kurum = depo.Kurumlar.First(k => k.Id == o.KurumId);
                var degisen = new List<string>();
                string? Yaz(string ad, string? eski, string? yeni)
                {
                    yeni = Yanit.Bosa(yeni);
                    if (eski != yeni) degisen.Add(ad);
                    return yeni;
                }
                kurum.GorunenAd = Yaz("GorunenAd", kurum.GorunenAd, istek.GorunenAd);
                kurum.VurguRenk = Yaz("VurguRenk", kurum.VurguRenk, istek.VurguRenk);
                kurum.MakbuzOnEk = Yaz("MakbuzOnEk", kurum.MakbuzOnEk, istek.MakbuzOnEk);
                kurum.KvkkMetni = Yaz("KvkkMetni", kurum.KvkkMetni, istek.KvkkMetni);
                if (kurum.IadeKesintiYuzde != istek.IadeKesintiYuzde) degisen.Add("IadeKesintiYuzde");
                kurum.IadeKesintiYuzde = istek.IadeKesintiYuzde;
                depo.Denetle(o, "Kurum", "Guncelle", degisen.Count == 0 ? "Özelleştirme (değişiklik yok)" : string.Join(", ", degisen));
            }
            return Results.NoContent();
        });

        ayar.MapPost("/logo", async (HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            if (!ctx.Request.HasFormContentType) return Yanit.Hata(400, "Logo dosyası gönderilmedi.");
            var dosya = (await ctx.Request.ReadFormAsync()).Files["dosya"];
            if (dosya is null || dosya.Length == 0) return Yanit.Hata(400, "Logo dosyası gönderilmedi.");
            if (dosya.Length > LogoSiniri) return Yanit.Hata(400, "Logo en fazla 2 MB olabilir.");
            using var akis = new MemoryStream();
            await dosya.CopyToAsync(akis);
            var baytlar = akis.ToArray();
            var tur = ResimTuru(baytlar);
            if (tur is null) return Yanit.Hata(400, "Logo PNG veya JPG olmalıdır.");
            lock (depo.Kilit)
            {
                var kurum = depo.Kurumlar.First(k => k.Id == o.KurumId);
                kurum.Logo = baytlar;
                kurum.LogoTuru = tur;
                depo.Denetle(o, "Kurum", "Guncelle", $"Logo yüklendi ({baytlar.Length / 1024} KB)");
                return Results.Json(kurum.Ozellestirme());
            }
        });

        ayar.MapDelete("/logo", (HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
            {
                var kurum = depo.Kurumlar.First(k => k.Id == o.KurumId);
                if (kurum.Logo is null) return Yanit.Hata(404, "Kurumun logosu yok.");
                kurum.Logo = null;
                kurum.LogoTuru = null;
                depo.Denetle(o, "Kurum", "Sil", "Logo kaldırıldı");
            }
            return Results.NoContent();
        });
    }

    /// <summary>Baştaki imza baytlarından PNG ya da JPEG; başka her şey null.</summary>
    private static string? ResimTuru(byte[] b) =>
        b.Length >= 8 && b[..8].SequenceEqual(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }) ? "image/png"
        : b.Length >= 3 && b[0] == 0xFF && b[1] == 0xD8 && b[2] == 0xFF ? "image/jpeg"
        : null;
}
