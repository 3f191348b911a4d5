// Deneme sunucusu (stand-in): denetim günlüğü (satırları her uç nokta depo.Denetle ile yazar), başvuru webhook'u ve günlüğü.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using ObsaRel.Shared.Dtos;

namespace ObsaRel.Api;

/// <summary>Webhook'a gelen bir istek; ham içerik saklanır, işlenemediyse elle yeniden işlenir.</summary>
public class WebhookIstegi
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid KurumId { get; set; }
    public DateTime Zaman { get; set; }
    public WebhookSonucu Sonuc { get; set; }
    public string? Telefon { get; set; }
    public string? Hata { get; set; }
    public string HamIcerik { get; set; } = "";

    public bool Basarili => Sonuc is WebhookSonucu.Islendi or WebhookSonucu.YenidenIslendi;

    /// <summary>Ham içeriğin gövdesi; JSON değilse null.</summary>
    public WebhookBasvurusu? Govde()
    {
        try { return JsonSerializer.Deserialize<WebhookBasvurusu>(HamIcerik, new JsonSerializerOptions(JsonSerializerDefaults.Web)); }
        catch (JsonException) { return null; }
    }

    public WebhookGunlukSatiri Satir() =>
        new(Id, Zaman, Basarili, Sonuc, Telefon, Hata, HamIcerik.Length > 200 ? HamIcerik[..200] + "…" : HamIcerik);
}

/// <summary>Dış formun gönderdiği gövde: {"telefon": "...", "ad": "...", "mesaj": "..."}.</summary>
public record WebhookBasvurusu(string? Telefon, string? Ad, string? Mesaj);

public partial class Depo
{
    public List<WebhookIstegi> WebhookIstekleri { get; } = [];

    /// <summary>
    /// Telefonu havuzda olmayan başvuruyu ekler (kilit altında) ve denetim satırı yazar; ilk mesaj
    /// başvurunun notu olur. Başvuru uç noktası, webhook ve toplu aktarım kullanır.
    /// </summary>
    public Basvuru BasvuruEkle(Oturum o, string telefon, string? ad, string? kaynak, string? mesaj)
    {
        var simdi = DateTime.Now;
        var b = new Basvuru
        {
            KurumId = o.KurumId, Telefon = telefon.Trim(), Ad = Yanit.Bosa(ad), Kaynak = Yanit.Bosa(kaynak), Notlar = Yanit.Bosa(mesaj),
            OlusturmaTarihi = simdi
        };
        if (b.Notlar is { } ilk) b.Mesajlar.Add(new MesajDto(ilk, simdi));
        lock (Kilit)
        {
            Basvurular.Add(b);
            Denetle(o, "Basvuru", "Ekle", $"{b.Ad ?? b.Telefon} ({b.Kaynak ?? "kaynak yok"})");
        }
        return b;
    }

    /// <summary>
    /// İsteğin ham içeriğinden başvuru çıkarır: okunamayan ya da telefonsuz içerik BozukMesaj olur. Telefon
    /// havuzdaysa mesaj o başvuruya yazılır. İşlenince sonuç verilen başarılı sonuçtur; hub'a gidecek
    /// olayı (ad ve başvuru) döner.
    /// </summary>
    public (string Olay, Basvuru Basvuru)? WebhookIsle(WebhookIstegi istek, Oturum o, WebhookSonucu basarili)
    {
        var govde = istek.Govde();
        lock (Kilit)
        {
            istek.Telefon = govde?.Telefon?.Trim();
            if (govde is null || TelefonAnahtari(govde.Telefon ?? "") == "")
            {
                istek.Sonuc = WebhookSonucu.BozukMesaj;
                istek.Hata = govde is null ? "Mesaj okunamadı (JSON bekleniyor)." : "Mesajda telefon yok.";
                return null;
            }
            istek.Sonuc = basarili;
            istek.Hata = null;
            var anahtar = TelefonAnahtari(govde.Telefon!);
            if (Basvurular.FirstOrDefault(b => b.KurumId == istek.KurumId && TelefonAnahtari(b.Telefon) == anahtar) is { } mevcut)
            {
                if (string.IsNullOrWhiteSpace(govde.Mesaj)) return ("BasvuruGuncellendi", mevcut);
                mevcut.Mesajlar.Add(new MesajDto(govde.Mesaj.Trim(), DateTime.Now));
                mevcut.Notlar = govde.Mesaj.Trim();
                Denetle(o, "Basvuru", "Guncelle", $"{mevcut.Ad ?? mevcut.Telefon}: yeni mesaj");
                return ("BasvuruGuncellendi", mevcut);
            }
            return ("YeniBasvuru", BasvuruEkle(o, govde.Telefon!, govde.Ad, "WhatsApp", govde.Mesaj));
        }
    }
}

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
                    .AsEnumerable().Reverse().Take(limit ?? 300)
                    .Select(d => new DenetimSatiri(d.Zaman, d.Islem, d.Varlik, d.Kullanici, d.Ozet)).ToList());
        }).Izin("Denetim");

        // Dış form (WhatsMod) başvuruyu kurum koduyla gönderir; gövdenin HMAC-SHA256 imzası kurumun webhook
        // secret'ıyla "X-Imza" başlığında (onaltılık) gelir. Bilinen kurumun her isteği sonucuyla günlüğe yazılır.
        app.MapPost("/api/webhooks/basvuru/{kurumKodu}", async (string kurumKodu, HttpContext ctx, Depo depo, IHubContext<BildirimHub> hub) =>
        {
            using var okuyucu = new StreamReader(ctx.Request.Body, Encoding.UTF8);
            var ham = await okuyucu.ReadToEndAsync();
            Kurum? kurum;
            lock (depo.Kilit)
                kurum = depo.Kurumlar.FirstOrDefault(k => k.Aktif && string.Equals(k.Kod, kurumKodu, StringComparison.OrdinalIgnoreCase));
            if (kurum is null) return Yanit.Hata(404, "Kurum bulunamadı.");
            var istek = new WebhookIstegi { KurumId = kurum.Id, Zaman = DateTime.Now, HamIcerik = ham };
            if (!ImzaGecerli(kurum.WebhookSecret, ham, ctx.Request.Headers["X-Imza"]))
            {
                istek.Sonuc = WebhookSonucu.ImzaHatasi;
                istek.Telefon = istek.Govde()?.Telefon?.Trim();
                istek.Hata = kurum.WebhookSecret is null ? "Kurumun webhook secret'ı tanımlı değil." : "İmza doğrulanamadı.";
                lock (depo.Kilit) depo.WebhookIstekleri.Add(istek);
                return Yanit.Hata(401, istek.Hata);
            }
            lock (depo.Kilit) depo.WebhookIstekleri.Add(istek);
            var sonuc = depo.WebhookIsle(istek, new Oturum { KurumId = kurum.Id, AdSoyad = "Webhook" }, WebhookSonucu.Islendi);
            if (sonuc is not { } olay) return Yanit.Hata(400, istek.Hata!);
            await hub.Clients.Group(BildirimHub.KurumGrubu(kurum.Id)).SendAsync(olay.Olay, olay.Basvuru.Dto());
            return Results.Json(istek.Satir());
        }).AllowAnonymous();

        var gunluk = app.MapGroup("/api/webhooks/gunluk").Izin("Denetim");
        gunluk.MapGet("", (int? limit, bool? sadeceHatali, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
                return Results.Json(depo.WebhookIstekleri
                    .Where(w => w.KurumId == o.KurumId && (sadeceHatali != true || !w.Basarili))
                    .AsEnumerable().Reverse().Take(limit ?? 300).Select(w => w.Satir()).ToList());
        });

        // Elle kurtarma: imza denetlenmeden saklanan ham içerik yeniden okunur; başvuruyu kuran oturumdaki kullanıcıdır.
        gunluk.MapPost("/{id:guid}/yeniden-isle", async (Guid id, HttpContext ctx, Depo depo, IHubContext<BildirimHub> hub) =>
        {
            var o = ctx.Oturum();
            WebhookIstegi? istek;
            lock (depo.Kilit) istek = depo.WebhookIstekleri.FirstOrDefault(w => w.Id == id && w.KurumId == o.KurumId);
            if (istek is null) return Yanit.Hata(404, "İstek bulunamadı.");
            if (istek.Basarili) return Yanit.Hata(400, "Bu istek zaten başarıyla işlenmiş.");
            var sonuc = depo.WebhookIsle(istek, o, WebhookSonucu.YenidenIslendi);
            if (sonuc is not { } olay) return Yanit.Hata(400, istek.Hata!);
            await hub.Clients.Group(BildirimHub.KurumGrubu(o.KurumId)).SendAsync(olay.Olay, olay.Basvuru.Dto());
            return Results.Json(istek.Satir());
        });
    }

    private static bool ImzaGecerli(string? secret, string govde, string? imza)
    {
        if (string.IsNullOrEmpty(secret) || string.IsNullOrEmpty(imza)) return false;
        byte[] gelen;
        try { gelen = Convert.FromHexString(imza.Trim()); }
        catch (FormatException) { return false; }
        return CryptographicOperations.FixedTimeEquals(gelen,
            HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(govde)));
    }
}
