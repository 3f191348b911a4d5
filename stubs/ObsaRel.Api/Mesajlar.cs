// Deneme sunucusu (stand-in): kurum içi mesajlaşma, okundu bilgisi ve kimin çevrimiçi olduğu.
using Microsoft.AspNetCore.SignalR;
using ObsaRel.Shared.Mesajlasma;

namespace ObsaRel.Api;

public class Mesaj
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid KurumId { get; set; }
    public Guid GonderenId { get; set; }
    public Guid AliciId { get; set; }
    public string Icerik { get; set; } = "";
    public DateTime Tarih { get; set; }
    public bool Okundu { get; set; }

    public MesajDto Dto(Guid isteyen) => new(Id, GonderenId, AliciId, Icerik, Tarih, Okundu, GonderenId == isteyen);
}

public partial class Depo
{
    public List<Mesaj> Mesajlar { get; } = [];
    /// <summary>Kullanıcı başına açık hub bağlantısı sayısı; sıfırdan büyükse çevrimiçi.</summary>
    public Dictionary<Guid, int> HubBaglantilari { get; } = [];
}

public partial class BildirimHub
{
    /// <summary>Kullanıcının ilk bağlantısında kurumuna "çevrimiçi" duyurur.</summary>
    private async Task CevrimiciBildirAsync()
    {
        int sayi;
        lock (depo.Kilit)
            depo.HubBaglantilari[Oturum.KullaniciId] = sayi = depo.HubBaglantilari.GetValueOrDefault(Oturum.KullaniciId) + 1;
        if (sayi == 1)
            await Clients.Group(KurumGrubu(Oturum.KurumId)).SendAsync("CevrimiciDegisti", Oturum.KullaniciId.ToString(), Oturum.AdSoyad, true);
    }

    /// <summary>Son bağlantısı kapanınca kurumuna "çevrimdışı" duyurur.</summary>
    public override async Task OnDisconnectedAsync(Exception? exception)
    {
        var o = (Oturum)Context.Items[nameof(Api.Oturum)]!;
        await BasvurulariBirakAsync();
        int sayi;
        lock (depo.Kilit)
        {
            sayi = depo.HubBaglantilari.GetValueOrDefault(o.KullaniciId) - 1;
            if (sayi > 0) depo.HubBaglantilari[o.KullaniciId] = sayi;
            else depo.HubBaglantilari.Remove(o.KullaniciId);
        }
        if (sayi <= 0)
            await Clients.Group(KurumGrubu(o.KurumId)).SendAsync("CevrimiciDegisti", o.KullaniciId.ToString(), o.AdSoyad, false);
        await base.OnDisconnectedAsync(exception);
    }
}

public class MesajUcNoktalari : IUcNoktaGrubu
{
    public void Esle(WebApplication app)
    {
        var grup = app.MapGroup("/api/mesajlar").Izin("Mesajlar.Kullan");

        // Kurumun (kendisi dışındaki) etkin kullanıcıları; okunmamış = o kişiden bana gelip okunmayanlar.
        grup.MapGet("/kisiler", (HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
                return Results.Json(depo.Kullanicilar
                    .Where(k => k.KurumId == o.KurumId && k.Aktif && k.Id != o.KullaniciId)
                    .OrderBy(k => k.AdSoyad)
                    .Select(k => new SohbetKisiDto(k.Id, k.AdSoyad,
                        depo.Roller.FirstOrDefault(r => r.Id == k.RolId)?.Ad,
                        depo.HubBaglantilari.GetValueOrDefault(k.Id) > 0,
                        depo.Mesajlar.Count(m => m.GonderenId == k.Id && m.AliciId == o.KullaniciId && !m.Okundu)))
                    .ToList());
        });

        // Sohbet eskiden yeniye (limit: en yeni N); o kişiden gelen okunmamışların tümü okundu olur.
        grup.MapGet("/{kisiId:guid}", async (Guid kisiId, int? limit, HttpContext ctx, Depo depo, IHubContext<BildirimHub> hub) =>
        {
            var o = ctx.Oturum();
            List<MesajDto> sohbet;
            List<Guid> okunan;
            lock (depo.Kilit)
            {
                if (!depo.Kullanicilar.Any(k => k.Id == kisiId && k.KurumId == o.KurumId))
                    return Yanit.Hata(404, "Kişi bulunamadı.");
                var mesajlar = depo.Mesajlar
                    .Where(m => (m.GonderenId == kisiId && m.AliciId == o.KullaniciId) ||
                                (m.GonderenId == o.KullaniciId && m.AliciId == kisiId))
                    .OrderBy(m => m.Tarih).ToList();
                var okunmamis = mesajlar.Where(m => m.GonderenId == kisiId && !m.Okundu).ToList();
                foreach (var m in okunmamis) m.Okundu = true;
                okunan = okunmamis.Select(m => m.Id).ToList();
                sohbet = mesajlar.Skip(limit is > 0 ? Math.Max(0, mesajlar.Count - limit.Value) : 0)
                    .Select(m => m.Dto(o.KullaniciId)).ToList();
            }
            if (okunan.Count > 0)
                await hub.Clients.Group(BildirimHub.KullaniciGrubu(kisiId)).SendAsync("MesajlarOkundu", o.KullaniciId, okunan);
            return Results.Json(sohbet);
        });

        grup.MapPost("/", async (MesajGonderIstek istek, HttpContext ctx, Depo depo, IHubContext<BildirimHub> hub) =>
        {
            var o = ctx.Oturum();
            if (string.IsNullOrWhiteSpace(istek.Icerik)) return Yanit.Hata(400, "Mesaj boş olamaz.");
            var mesaj = new Mesaj
            {
                KurumId = o.KurumId, GonderenId = o.KullaniciId, AliciId = istek.AliciId,
                Icerik = istek.Icerik.Trim(), Tarih = DateTime.Now
            };
            lock (depo.Kilit)
            {
                if (!depo.Kullanicilar.Any(k => k.Id == istek.AliciId && k.KurumId == o.KurumId && k.Aktif && k.Id != o.KullaniciId))
                    return Yanit.Hata(404, "Kişi bulunamadı.");
                depo.Mesajlar.Add(mesaj);
            }
            await hub.Clients.Groups(BildirimHub.KullaniciGrubu(mesaj.AliciId), BildirimHub.KullaniciGrubu(o.KullaniciId))
                .SendAsync("YeniMesaj", mesaj.Dto(mesaj.AliciId));
            return Results.Json(mesaj.Dto(o.KullaniciId));
        });
    }
}
