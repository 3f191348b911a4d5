// Deneme sunucusu (stand-in): izin kataloğu, roller ve izinleri, kullanıcılar ve şifre sıfırlama.
using ObsaRel.Shared.Dtos;
using ObsaRel.Shared.Yetki;

namespace ObsaRel.Api;

public partial class Rol
{
    public string? Aciklama { get; set; }

    public RolDto Dto() => new(Id, Ad, Aciklama, SistemRolu,
        Izinler.Select(i => new RolIzinDto(i.Anahtar, (IzinKapsami)i.Kapsam)).ToList());
}

public partial class Kullanici
{
    public KullaniciDto Dto() => new(Id, Eposta, AdSoyad, RolId, SubeId, Aktif);
}

public class YetkiUcNoktalari : IUcNoktaGrubu
{
    public void Esle(WebApplication app)
    {
        var grup = app.MapGroup("/api/yetki").Izin("Yetki");
        grup.MapGet("/izinler", () => Results.Json(IzinKatalogu.Tumu));

        grup.MapGet("/roller", (HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
                return Results.Json(depo.Roller.Where(r => r.KurumId == o.KurumId)
                    .OrderByDescending(r => r.SistemRolu).ThenBy(r => r.Ad).Select(r => r.Dto()).ToList());
        });
        grup.MapPost("/roller", (RolKaydetIstek istek, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            if (string.IsNullOrWhiteSpace(istek.Ad)) return Yanit.Hata(400, "Rol adı gereklidir.");
            var rol = new Rol { KurumId = o.KurumId };
            lock (depo.Kilit)
            {
                RolYaz(rol, istek);
                depo.Roller.Add(rol);
                depo.Denetle(o, "Rol", "Ekle", rol.Ad);
                if (rol.Izinler.Count > 0) depo.Denetle(o, "RolIzin", "Guncelle", $"{rol.Ad}: {rol.Izinler.Count} izin");
                return Results.Json(rol.Dto());
            }
        });
        grup.MapPut("/roller/{id:guid}", (Guid id, RolKaydetIstek istek, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
            {
                var rol = depo.Roller.FirstOrDefault(r => r.Id == id && r.KurumId == o.KurumId);
                if (rol is null) return Yanit.Hata(404, "Rol bulunamadı.");
                if (rol.SistemRolu) return Yanit.Hata(400, "Sistem rolü düzenlenemez.");
                if (string.IsNullOrWhiteSpace(istek.Ad)) return Yanit.Hata(400, "Rol adı gereklidir.");
                var eski = string.Join(",", rol.Izinler.Select(i => $"{i.Anahtar}={i.Kapsam}"));
                RolYaz(rol, istek);
                depo.Denetle(o, "Rol", "Guncelle", rol.Ad);
                if (eski != string.Join(",", rol.Izinler.Select(i => $"{i.Anahtar}={i.Kapsam}")))
                    depo.Denetle(o, "RolIzin", "Guncelle", $"{rol.Ad}: {rol.Izinler.Count} izin");
                return Results.Json(rol.Dto());
            }
        });
        grup.MapDelete("/roller/{id:guid}", (Guid id, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
            {
                var rol = depo.Roller.FirstOrDefault(r => r.Id == id && r.KurumId == o.KurumId);
                if (rol is null) return Yanit.Hata(404, "Rol bulunamadı.");
                if (rol.SistemRolu) return Yanit.Hata(400, "Sistem rolü silinemez.");
                depo.Roller.Remove(rol);
                depo.Denetle(o, "Rol", "Sil", rol.Ad);
            }
            return Results.NoContent();
        });

        grup.MapGet("/kullanicilar", (HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
                return Results.Json(depo.Kullanicilar.Where(u => u.KurumId == o.KurumId)
                    .OrderBy(u => u.AdSoyad).Select(u => u.Dto()).ToList());
        });
        grup.MapPost("/kullanicilar", (KullaniciOlusturIstek istek, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            var eposta = istek.Eposta?.Trim() ?? "";
            if (eposta == "" || string.IsNullOrWhiteSpace(istek.AdSoyad))
                return Yanit.Hata(400, "E-posta ve ad soyad gereklidir.");
            if (SifreHatasi(istek.Sifre) is { } sifreHatasi) return sifreHatasi;
            lock (depo.Kilit)
            {
                if (AtamaHatasi(depo, o, istek.RolId, istek.SubeId) is { } hata) return hata;
                if (depo.Kullanicilar.Any(u => u.KurumId == o.KurumId &&
                        string.Equals(u.Eposta, eposta, StringComparison.OrdinalIgnoreCase)))
                    return Yanit.Hata(400, "Bu e-posta ile bir kullanıcı zaten var.");
                if (LimitHatasi(depo, o) is { } limit) return limit;
                var kullanici = new Kullanici
                {
                    KurumId = o.KurumId, Eposta = eposta, AdSoyad = istek.AdSoyad.Trim(),
                    SifreOzeti = Sifre.Ozetle(istek.Sifre), RolId = istek.RolId, SubeId = istek.SubeId
                };
                depo.Kullanicilar.Add(kullanici);
                depo.Denetle(o, "Kullanici", "Ekle", eposta);
                return Results.Json(kullanici.Dto());
            }
        });
        grup.MapPut("/kullanicilar/{id:guid}", (Guid id, KullaniciGuncelleIstek istek, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            if (string.IsNullOrWhiteSpace(istek.AdSoyad)) return Yanit.Hata(400, "Ad soyad gereklidir.");
            lock (depo.Kilit)
            {
                var kullanici = depo.Kullanicilar.FirstOrDefault(u => u.Id == id && u.KurumId == o.KurumId);
                if (kullanici is null) return Yanit.Hata(404, "Kullanıcı bulunamadı.");
                if (AtamaHatasi(depo, o, istek.RolId, istek.SubeId) is { } hata) return hata;
                // Pasif hesabı yeniden açmak da limite sayılır.
                if (!kullanici.Aktif && istek.Aktif && LimitHatasi(depo, o) is { } limit) return limit;
                kullanici.AdSoyad = istek.AdSoyad.Trim();
                kullanici.RolId = istek.RolId;
                kullanici.SubeId = istek.SubeId;
                kullanici.Aktif = istek.Aktif;
                // Pasifleşen kullanıcının açık oturumları kapanır.
                if (!istek.Aktif) depo.Oturumlar.RemoveAll(s => s.KullaniciId == id);
                depo.Denetle(o, "Kullanici", "Guncelle", kullanici.Eposta);
                return Results.Json(kullanici.Dto());
            }
        });
        grup.MapPost("/kullanicilar/{id:guid}/sifre-sifirla", (Guid id, SifreSifirlaIstek istek, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            if (SifreHatasi(istek.YeniSifre) is { } sifreHatasi) return sifreHatasi;
            lock (depo.Kilit)
            {
                var kullanici = depo.Kullanicilar.FirstOrDefault(u => u.Id == id && u.KurumId == o.KurumId);
                if (kullanici is null) return Yanit.Hata(404, "Kullanıcı bulunamadı.");
                kullanici.SifreOzeti = Sifre.Ozetle(istek.YeniSifre);
                depo.Denetle(o, "Kullanici", "SifreSifirla", kullanici.Eposta);
            }
            return Results.NoContent();
        });
    }

    /// <summary>Yalnız katalogdaki anahtarlar, kapsamı Yok olmayanlar, her anahtar bir kez; eski liste yerine geçer.</summary>
    private static void RolYaz(Rol rol, RolKaydetIstek istek)
    {
        rol.Ad = istek.Ad.Trim();
        rol.Aciklama = Yanit.Bosa(istek.Aciklama);
        rol.Izinler = (istek.Izinler ?? [])
            .Where(i => i.Kapsam != IzinKapsami.Yok && IzinKatalogu.Tumu.Any(k => k.Anahtar == i.IzinAnahtari))
            .DistinctBy(i => i.IzinAnahtari)
            .Select(i => new RolIzni { Anahtar = i.IzinAnahtari, Kapsam = (int)i.Kapsam }).ToList();
    }

    private static IResult? SifreHatasi(string? sifre) =>
        (sifre ?? "").Length < 8 ? Yanit.Hata(400, "Şifre en az 8 karakter olmalıdır.") : null;

    private static IResult? AtamaHatasi(Depo depo, Oturum o, Guid rolId, Guid? subeId)
    {
        if (!depo.Roller.Any(r => r.Id == rolId && r.KurumId == o.KurumId)) return Yanit.Hata(400, "Rol bulunamadı.");
        if (subeId is { } s && !depo.Subeler.Any(x => x.Id == s && x.KurumId == o.KurumId))
            return Yanit.Hata(400, "Şube bulunamadı.");
        return null;
    }

    /// <summary>Kurumun kullanıcı limiti varsa aktif kullanıcı sayısı ona ulaştığında yeni aktif hesap açılmaz.</summary>
    private static IResult? LimitHatasi(Depo depo, Oturum o)
    {
        var limit = depo.Kurumlar.First(k => k.Id == o.KurumId).KullaniciLimiti;
        return limit is { } n && depo.Kullanicilar.Count(u => u.KurumId == o.KurumId && u.Aktif) >= n
            ? Yanit.Hata(400, $"Kullanıcı limitine ulaşıldı ({n}).")
            : null;
    }
}
