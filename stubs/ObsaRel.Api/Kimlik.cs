// Deneme sunucusu (stand-in): giriş ve belirteç yenileme.
using ObsaRel.Shared.Dtos;

namespace ObsaRel.Api;

public class Kimlik : IUcNoktaGrubu
{
    public void Esle(WebApplication app)
    {
        app.MapPost("/api/auth/login", (GirisIstek istek, Depo depo) =>
        {
            lock (depo.Kilit)
            {
                var kurum = depo.Kurumlar.FirstOrDefault(k =>
                    string.Equals(k.Kod, istek.KurumKodu?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (kurum is null) return Yanit.Hata(401, "Kurum kodu, e-posta veya şifre hatalı.");
                if (!kurum.Aktif) return Yanit.Hata(403, "Kurum hesabı pasif; giriş yapılamaz.");
                var kullanici = depo.Kullanicilar.FirstOrDefault(u => u.KurumId == kurum.Id &&
                    string.Equals(u.Eposta, istek.Eposta?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (kullanici is null || !Sifre.Dogrula(istek.Sifre ?? "", kullanici.SifreOzeti))
                    return Yanit.Hata(401, "Kurum kodu, e-posta veya şifre hatalı.");
                if (!kullanici.Aktif) return Yanit.Hata(403, "Kullanıcı hesabı pasif.");
                return Results.Json(OturumAc(depo, kurum, kullanici));
            }
        }).AllowAnonymous();

        app.MapPost("/api/auth/refresh", (YenilemeIstek istek, Depo depo) =>
        {
            lock (depo.Kilit)
            {
                var eski = depo.Oturumlar.FirstOrDefault(o => o.YenilemeBelirteci == istek.RefreshToken);
                var kurum = eski is null ? null : depo.Kurumlar.FirstOrDefault(k => k.Id == eski.KurumId);
                var kullanici = eski is null ? null : depo.Kullanicilar.FirstOrDefault(u => u.Id == eski.KullaniciId);
                if (eski is null || kurum is null || kullanici is null ||
                    !string.Equals(kurum.Kod, istek.KurumKodu, StringComparison.OrdinalIgnoreCase))
                    return Yanit.Hata(401, "Oturum süresi doldu; yeniden giriş yapın.");
                if (!kurum.Aktif || !kullanici.Aktif) return Yanit.Hata(401, "Hesap pasif; yeniden giriş yapın.");
                depo.Oturumlar.Remove(eski);
                return Results.Json(OturumAc(depo, kurum, kullanici));
            }
        }).AllowAnonymous();
    }

    /// <summary>Yeni belirteçlerle oturum açar; izinler ve modüller bu andaki haliyle yanıta girer.</summary>
    private static GirisYanit OturumAc(Depo depo, Kurum kurum, Kullanici kullanici)
    {
        var rol = depo.Roller.FirstOrDefault(r => r.Id == kullanici.RolId);
        var oturum = new Oturum
        {
            ErisimBelirteci = Depo.YeniBelirtec(),
            YenilemeBelirteci = Depo.YeniBelirtec(),
            ErisimBitis = DateTime.UtcNow + depo.ErisimSuresi,
            KullaniciId = kullanici.Id,
            KurumId = kurum.Id,
            AdSoyad = kullanici.AdSoyad,
            RolId = kullanici.RolId,
            Izinler = rol?.Izinler.Where(i => i.Kapsam > 0).Select(i => i.Anahtar).ToList() ?? []
        };
        depo.Oturumlar.Add(oturum);
        return new GirisYanit(oturum.ErisimBelirteci, oturum.YenilemeBelirteci, kurum.Kod, kullanici.Eposta,
            kullanici.Id, kullanici.AdSoyad, rol?.Ad ?? "", kurum.VurguRenk, [.. oturum.Izinler], [.. kurum.Moduller], kurum.SaticiMi);
    }
}
