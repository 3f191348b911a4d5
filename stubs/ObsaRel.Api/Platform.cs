// Deneme sunucusu (stand-in): satıcı yönetimi; kurum açma, kurum bilgileri, modül lisansı ve kullanıcı sınırı.
using ObsaRel.Shared.Platform;

namespace ObsaRel.Api;

public partial class Kurum
{
    /// <summary>Gelen webhook isteklerinin HMAC imzası bu secret ile doğrulanır.</summary>
    public string? WebhookSecret { get; set; }

    public KurumOzetDto Ozet() => new(Id, Kod, Ad, Aktif, SaticiMi, WebhookSecret, [.. Moduller], KullaniciLimiti);
}

public class PlatformUcNoktalari : IUcNoktaGrubu
{
    public void Esle(WebApplication app)
    {
        var g = app.MapGroup("/api/platform/kurumlar").Izin("Platform").AddEndpointFilter(async (baglam, sonraki) =>
        {
            // Yalnız satıcı kurumunun kullanıcıları kurumları görür ve değiştirir.
            var depo = baglam.HttpContext.RequestServices.GetRequiredService<Depo>();
            var o = baglam.HttpContext.Oturum();
            bool satici;
            lock (depo.Kilit) satici = depo.Kurumlar.Any(k => k.Id == o.KurumId && k.SaticiMi);
            return satici ? await sonraki(baglam) : Yanit.Hata(403, "Bu sayfa yalnız satıcı yönetimine açıktır.");
        });

        g.MapGet("", (Depo depo) =>
        {
            lock (depo.Kilit)
                return Results.Json(depo.Kurumlar.OrderByDescending(k => k.SaticiMi).ThenBy(k => k.Kod).Select(k => k.Ozet()).ToList());
        });

        g.MapPost("", (KurumOlusturIstek istek, HttpContext ctx, Depo depo) =>
        {
            var kod = istek.Kod?.Trim().ToUpperInvariant() ?? "";
            var eposta = istek.AdminEposta?.Trim() ?? "";
            if (kod.Length == 0) return Yanit.Hata(400, "Kurum kodu gereklidir.");
            if (string.IsNullOrWhiteSpace(istek.Ad)) return Yanit.Hata(400, "Kurum adı gereklidir.");
            if (!System.Net.Mail.MailAddress.TryCreate(eposta, out _)) return Yanit.Hata(400, "Geçerli bir yönetici e-postası girin.");
            if ((istek.AdminSifre ?? "").Length < 8) return Yanit.Hata(400, "Yönetici şifresi en az 8 karakter olmalıdır.");
            lock (depo.Kilit)
            {
                if (depo.Kurumlar.Any(k => string.Equals(k.Kod, kod, StringComparison.OrdinalIgnoreCase)))
                    return Yanit.Hata(400, $"{kod} kodu başka bir kurumda kullanılıyor.");
                var kurum = new Kurum
                {
                    Kod = kod, Ad = istek.Ad.Trim(), WebhookSecret = istek.WebhookSecret, Moduller = [.. istek.Moduller.Distinct()]
                };
                // Yönetici rolü sistem rolüdür ve izin kataloğunun tamamını taşır.
                var rol = new Rol
                {
                    KurumId = kurum.Id, Ad = "Yönetici", SistemRolu = true,
                    Izinler = IzinKatalogu.Tumu.Select(i => new RolIzni { Anahtar = i.Anahtar, Kapsam = 2 }).ToList()
                };
                depo.Kurumlar.Add(kurum);
                depo.Roller.Add(rol);
                depo.Kullanicilar.Add(new Kullanici
                {
                    KurumId = kurum.Id, Eposta = eposta, AdSoyad = "Kurum Yöneticisi",
                    SifreOzeti = Sifre.Ozetle(istek.AdminSifre!), RolId = rol.Id
                });
                depo.Denetle(ctx.Oturum(), "Kurum", "Ekle", $"{kod} · {kurum.Ad} açıldı; yönetici {eposta}");
                return Results.Json(kurum.Ozet());
            }
        });

        g.MapPut("/{id:guid}", (Guid id, KurumGuncelleIstek istek, HttpContext ctx, Depo depo) =>
        {
            if (string.IsNullOrWhiteSpace(istek.Ad)) return Yanit.Hata(400, "Kurum adı gereklidir.");
            var o = ctx.Oturum();
            lock (depo.Kilit)
            {
                var kurum = depo.Kurumlar.FirstOrDefault(k => k.Id == id);
                if (kurum is null) return Yanit.Hata(404, "Kurum bulunamadı.");
                // Satıcı kendi kurumunu kapatırsa kimse kurumları yönetemez.
                if (kurum.Id == o.KurumId && !istek.Aktif) return Yanit.Hata(400, "Kendi kurumunuzu pasif yapamazsınız.");
                kurum.Ad = istek.Ad.Trim();
                kurum.Aktif = istek.Aktif;
                kurum.WebhookSecret = Yanit.Bosa(istek.WebhookSecret);
                depo.Denetle(o, "Kurum", "Guncelle", $"{kurum.Kod} · {kurum.Ad} ({(kurum.Aktif ? "aktif" : "pasif")})");
                return Results.Json(kurum.Ozet());
            }
        });

        g.MapPut("/{id:guid}/lisanslar", (Guid id, LisansGuncelleIstek istek, HttpContext ctx, Depo depo) =>
        {
            if (istek.KullaniciLimiti is < 1) return Yanit.Hata(400, "Kullanıcı limiti en az 1 olmalıdır (sınırsız için boş bırakın).");
            lock (depo.Kilit)
            {
                var kurum = depo.Kurumlar.FirstOrDefault(k => k.Id == id);
                if (kurum is null) return Yanit.Hata(404, "Kurum bulunamadı.");
                kurum.Moduller = [.. istek.Moduller.Distinct()];
                kurum.KullaniciLimiti = istek.KullaniciLimiti;
                depo.Denetle(ctx.Oturum(), "Kurum", "Guncelle", $"{kurum.Kod} lisansları: " +
                    (kurum.Moduller.Count == 0 ? "tüm modüller" : string.Join(", ", kurum.Moduller)) +
                    $"; kullanıcı sınırı {kurum.KullaniciLimiti?.ToString() ?? "yok"}");
                return Results.Json(kurum.Ozet());
            }
        });
    }
}
