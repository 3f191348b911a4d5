// Deneme sunucusu (stand-in): başvuru havuzu — başvurular, arama kayıtları, atama ve kimin hangi başvuruyu açtığı.
using System.Globalization;
using Microsoft.AspNetCore.SignalR;
using ObsaRel.Shared.Crm;
using ObsaRel.Shared.Dtos;
using ObsaRel.Shared.Kayit;

namespace ObsaRel.Api;

public class AramaKaydi
{
    public DateTime Tarih { get; set; }
    public string Arayan { get; set; } = "";
    public Guid ArayanId { get; set; }
    public BasvuruDurumu Durum { get; set; }
    public string? Not { get; set; }
    public DateTime? TekrarAramaTarihi { get; set; }
    public Guid? VazgecmeNedeniId { get; set; }
}

public class Basvuru
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid KurumId { get; set; }
    public string Telefon { get; set; } = "";
    public string? Ad { get; set; }
    public string? Kaynak { get; set; }
    public BasvuruDurumu Durum { get; set; }
    public Guid? AtananId { get; set; }
    public Guid? EgitimId { get; set; }
    public bool KvkkRiza { get; set; }
    public bool PazarlamaIzni { get; set; }
    public DateTime OlusturmaTarihi { get; set; }
    /// <summary>Yerel günün başı.</summary>
    public DateTime? TekrarAramaTarihi { get; set; }
    /// <summary>Son not: ilk mesaj ya da son görüşme notu.</summary>
    public string? Notlar { get; set; }
    public List<MesajDto> Mesajlar { get; set; } = [];
    public List<AramaKaydi> Aramalar { get; set; } = [];
    /// <summary>Kayda dönüştürülünce açılan kayıt.</summary>
    public Guid? KayitId { get; set; }

    public BasvuruDto Dto() => new(Id, Ad, Telefon, Kaynak, Durum, AtananId, EgitimId, KvkkRiza, PazarlamaIzni,
        OlusturmaTarihi, TekrarAramaTarihi, Notlar);
}

public partial class Depo
{
    public List<Basvuru> Basvurular { get; set; } = [];

    /// <summary>Numaranın son on hanesi: "0506 111 22 33" ile "+90 506 111 2233" aynı numaradır.</summary>
    public static string TelefonAnahtari(string telefon)
    {
        var rakamlar = new string(telefon.Where(char.IsDigit).ToArray());
        return rakamlar.Length > 10 ? rakamlar[^10..] : rakamlar;
    }

    /// <summary>Kurumun başvurusu (başka kurumunki null).</summary>
    public Basvuru? BasvuruBul(Guid kurumId, Guid id)
    {
        lock (Kilit) return Basvurular.FirstOrDefault(b => b.Id == id && b.KurumId == kurumId);
    }
}

public partial class BildirimHub
{
    /// <summary>Bu bağlantının açık tuttuğu başvurular.</summary>
    private HashSet<Guid> AcikBasvurular =>
        (HashSet<Guid>)(Context.Items.TryGetValue(nameof(AcikBasvurular), out var k) ? k! : Context.Items[nameof(AcikBasvurular)] = new HashSet<Guid>());

    /// <summary>Başvuruyu açan, kurumundaki öteki bağlantılara "şu kişi görüşüyor" duyurur.</summary>
    public async Task BasvuruAc(Guid id)
    {
        var o = (Oturum)Context.Items[nameof(Api.Oturum)]!;
        AcikBasvurular.Add(id);
        await Clients.OthersInGroup(KurumGrubu(o.KurumId)).SendAsync("BasvuruAcik", id.ToString(), o.AdSoyad);
    }

    public async Task BasvuruKapat(Guid id)
    {
        var o = (Oturum)Context.Items[nameof(Api.Oturum)]!;
        if (AcikBasvurular.Remove(id))
            await Clients.OthersInGroup(KurumGrubu(o.KurumId)).SendAsync("BasvuruKapandi", id.ToString());
    }

    /// <summary>Kopan bağlantının açık tuttuğu başvurular bırakılır (istemci kapanışta bildirmez).</summary>
    private async Task BasvurulariBirakAsync()
    {
        foreach (var id in AcikBasvurular.ToList()) await BasvuruKapat(id);
    }
}

public class CrmUcNoktalari : IUcNoktaGrubu
{
    private static readonly CompareInfo Tr = new CultureInfo("tr-TR").CompareInfo;

    public void Esle(WebApplication app)
    {
        var grup = app.MapGroup("/api/crm").Izin("Basvurular");

        // Başvurunun atanabileceği kişiler: kurumun etkin kullanıcıları.
        grup.MapGet("/kullanicilar", (HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
                return Results.Json(depo.Kullanicilar.Where(k => k.KurumId == o.KurumId && k.Aktif).OrderBy(k => k.AdSoyad)
                    .Select(k => new KullaniciOzetDto(k.Id, k.AdSoyad)).ToList());
        });

        // Yeniden eskiye. arama: ad ya da telefon; aranacaklar: tekrar arama günü bugün ya da geçmiş, açık olanlar.
        grup.MapGet("/basvurular", (BasvuruDurumu? durum, string? arama, bool? aranacaklar, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            var metin = arama?.Trim() ?? "";
            var rakam = new string(metin.Where(char.IsDigit).ToArray()).TrimStart('0');
            lock (depo.Kilit)
                return Results.Json(depo.Basvurular
                    .Where(b => b.KurumId == o.KurumId && (durum is null || b.Durum == durum))
                    .Where(b => metin == "" || (b.Ad is { } ad && Tr.IndexOf(ad, metin, CompareOptions.IgnoreCase) >= 0)
                                || (rakam != "" && Depo.TelefonAnahtari(b.Telefon).Contains(rakam)))
                    .Where(b => aranacaklar != true || (b.TekrarAramaTarihi?.Date <= DateTime.Today
                                && b.Durum is not (BasvuruDurumu.KayitOldu or BasvuruDurumu.Vazgecti)))
                    .OrderByDescending(b => b.OlusturmaTarihi).Select(b => b.Dto()).ToList());
        });

        grup.MapGet("/basvurular/{id:guid}", (Guid id, HttpContext ctx, Depo depo) =>
        {
            var b = depo.BasvuruBul(ctx.Oturum().KurumId, id);
            if (b is null) return Yanit.Hata(404, "Başvuru bulunamadı.");
            lock (depo.Kilit)
                return Results.Json(new BasvuruDetayDto(b.Mesajlar.OrderBy(m => m.Tarih).ToList(),
                    b.Aramalar.OrderByDescending(a => a.Tarih).Select(a => new AramaDto(a.Tarih, a.Arayan, a.Durum, a.Not,
                        a.TekrarAramaTarihi, depo.ListeOgeleri.FirstOrDefault(l => l.Id == a.VazgecmeNedeniId)?.Deger)).ToList()));
        });

        // Havuzda bir telefon bir kez bulunur; ilk mesaj başvurunun notu ve ilk mesajı olur.
        grup.MapPost("/basvurular", async (BasvuruOlusturIstek istek, HttpContext ctx, Depo depo, IHubContext<BildirimHub> hub) =>
        {
            var o = ctx.Oturum();
            if (string.IsNullOrWhiteSpace(istek.Telefon) || Depo.TelefonAnahtari(istek.Telefon) == "")
                return Yanit.Hata(400, "Telefon gereklidir.");
            Basvuru basvuru;
            lock (depo.Kilit)
            {
                var anahtar = Depo.TelefonAnahtari(istek.Telefon);
                if (depo.Basvurular.FirstOrDefault(b => b.KurumId == o.KurumId && Depo.TelefonAnahtari(b.Telefon) == anahtar) is { } mevcut)
                    return Yanit.Hata(409, $"Bu telefon zaten havuzda: {mevcut.Ad ?? mevcut.Telefon}.");
                basvuru = depo.BasvuruEkle(o, istek.Telefon, istek.Ad, istek.Kaynak, istek.Mesaj);
            }
            await hub.Clients.Group(BildirimHub.KurumGrubu(o.KurumId)).SendAsync("YeniBasvuru", basvuru.Dto());
            return Results.Json(basvuru.Dto());
        }).Izin("Basvurular.Ara");

        grup.MapPut("/basvurular/{id:guid}", (Guid id, BasvuruGuncelleIstek istek, HttpContext ctx, Depo depo, IHubContext<BildirimHub> hub) =>
            Degistir(ctx, depo, hub, id, "Basvuru", b =>
            {
                if (istek.EgitimId is { } e && depo.EgitimBul(b.KurumId, e) is null) return "Eğitim bulunamadı.";
                b.Ad = Yanit.Bosa(istek.Ad);
                b.KvkkRiza = istek.KvkkRiza;
                b.PazarlamaIzni = istek.PazarlamaIzni;
                b.EgitimId = istek.EgitimId;
                return null;
            }, b => $"{b.Ad ?? b.Telefon} bilgileri"));

        grup.MapPost("/basvurular/{id:guid}/ata", (Guid id, AtamaIstek istek, HttpContext ctx, Depo depo, IHubContext<BildirimHub> hub) =>
            Degistir(ctx, depo, hub, id, "Basvuru", b =>
            {
                if (istek.KullaniciId is { } k && !depo.Kullanicilar.Any(x => x.Id == k && x.KurumId == b.KurumId && x.Aktif))
                    return "Kullanıcı bulunamadı.";
                b.AtananId = istek.KullaniciId;
                return null;
            }, b => $"{b.Ad ?? b.Telefon} atandı: {depo.Kullanicilar.FirstOrDefault(k => k.Id == b.AtananId)?.AdSoyad ?? "kimse"}"))
            .Izin("Basvurular.Ata");

        // Arama kaydı başvurunun durumunu değiştirmenin tek yoludur. Vazgeçme nedeni yalnız "Vazgeçti" için
        // zorunludur ve saklanır; "Ulaşılamadı" tarihsiz gelirse ertesi gün aranır.
        grup.MapPost("/basvurular/{id:guid}/arama", (Guid id, AramaEkleIstek istek, HttpContext ctx, Depo depo, IHubContext<BildirimHub> hub) =>
            Degistir(ctx, depo, hub, id, "AramaKaydi", b =>
            {
                var vazgecti = istek.YeniDurum == BasvuruDurumu.Vazgecti;
                if (vazgecti && istek.VazgecmeNedeniId is null) return "Vazgeçme nedeni seçin (kayıp analizi için zorunlu).";
                if (vazgecti && !depo.ListeOgeleri.Any(l => l.Id == istek.VazgecmeNedeniId && l.KurumId == b.KurumId && l.Liste == "VazgecmeNedeni"))
                    return "Vazgeçme nedeni bulunamadı.";
                var tekrar = istek.TekrarAramaTarihi?.ToLocalTime().Date
                             ?? (istek.YeniDurum == BasvuruDurumu.UlasilamadiSonrakiGun ? DateTime.Today.AddDays(1) : null);
                var not = Yanit.Bosa(istek.Not);
                b.Aramalar.Add(new AramaKaydi
                {
                    Tarih = DateTime.Now, Arayan = ctx.Oturum().AdSoyad, ArayanId = ctx.Oturum().KullaniciId, Durum = istek.YeniDurum, Not = not,
                    TekrarAramaTarihi = tekrar, VazgecmeNedeniId = vazgecti ? istek.VazgecmeNedeniId : null
                });
                b.Durum = istek.YeniDurum;
                b.TekrarAramaTarihi = tekrar;
                if (not is not null) b.Notlar = not;
                return null;
            }, b => $"{b.Ad ?? b.Telefon}: {b.Durum}"))
            .Izin("Basvurular.Ara");

        // Başvurudan kayıt: öğrenci TC ya da telefonla bulunur, yoksa açılır; kayıt ödeme planıyla açılır
        // (peşinat bugünün ödemesi, kalan taksitlere bölünür) ve başvuru "Kayıt Oldu" olur.
        app.MapPost("/api/kayit/donusum", (DonusumIstek istek, HttpContext ctx, Depo depo, IHubContext<BildirimHub> hub) =>
        {
            var tc = Yanit.Bosa(istek.TcNo);
            if (string.IsNullOrWhiteSpace(istek.AdSoyad)) return Task.FromResult(Yanit.Hata(400, "Ad soyad gereklidir."));
            if (tc is not null && (tc.Length != 11 || !tc.All(char.IsDigit)))
                return Task.FromResult(Yanit.Hata(400, "TC kimlik numarası 11 haneli olmalıdır."));
            if (istek.Ucret <= 0 || istek.Pesinat < 0 || istek.TaksitSayisi < 0)
                return Task.FromResult(Yanit.Hata(400, "Ücret, peşinat ve taksit sayısı geçerli olmalıdır."));
            if (istek.Pesinat > istek.Ucret) return Task.FromResult(Yanit.Hata(400, "Peşinat anlaşılan ücreti aşamaz."));
            Kayit? kayit = null;
            return Degistir(ctx, depo, hub, istek.BasvuruId, "Basvuru", b =>
            {
                if (b.KayitId is not null) return "Bu başvuru zaten kayda dönüştürüldü.";
                if (depo.EgitimBul(b.KurumId, istek.EgitimId) is not { Aktif: true } egitim) return "Eğitim bulunamadı.";
                var anahtar = Depo.TelefonAnahtari(b.Telefon);
                var ogrenci = depo.Ogrenciler.Where(g => g.KurumId == b.KurumId && !g.Arsivde)
                                  .FirstOrDefault(g => (tc is not null && g.TcNo == tc) || Depo.TelefonAnahtari(g.Telefon) == anahtar)
                              ?? new Ogrenci { AdSoyad = istek.AdSoyad.Trim(), Telefon = b.Telefon, TcNo = tc, Eposta = Yanit.Bosa(istek.Eposta) };
                kayit = depo.KayitAc(b.KurumId, ogrenci, egitim.Id, egitim.Ad, egitim.SureAy, istek.Ucret, istek.Pesinat,
                    istek.TaksitSayisi, istek.IlkVade ?? DateTime.Today.AddMonths(1), ctx.Oturum());
                if (depo.Taksitler.Count(t => t.KayitId == kayit.Id) is > 0 and var taksit)
                    depo.Denetle(ctx.Oturum(), "Taksit", "Ekle", $"{ogrenci.AdSoyad} · {egitim.Ad} · {taksit} taksit");
                b.KayitId = kayit.Id;
                b.Durum = BasvuruDurumu.KayitOldu;
                b.EgitimId = egitim.Id;
                return null;
            }, b => $"{b.Ad ?? b.Telefon} kayda dönüştü", _ => Results.Json(new { ogrenciId = kayit!.OgrenciId, kayitId = kayit.Id }));
        }).Izin("Kayitlar.Olustur");
    }

    /// <summary>
    /// Kurumun başvurusunu kilit altında değiştirir (hata metni 400 olur), denetim satırı yazar, kuruma
    /// BasvuruGuncellendi yayınlar ve güncel başvuruyu (ya da verilen yanıtı) döner.
    /// </summary>
    private static async Task<IResult> Degistir(HttpContext ctx, Depo depo, IHubContext<BildirimHub> hub, Guid id,
        string varlik, Func<Basvuru, string?> degisiklik, Func<Basvuru, string> ozet, Func<BasvuruDto, IResult>? yanit = null)
    {
        var o = ctx.Oturum();
        BasvuruDto dto;
        lock (depo.Kilit)
        {
            var b = depo.BasvuruBul(o.KurumId, id);
            if (b is null) return Yanit.Hata(404, "Başvuru bulunamadı.");
            if (degisiklik(b) is { } hata) return Yanit.Hata(400, hata);
            depo.Denetle(o, varlik, varlik == "AramaKaydi" ? "Ekle" : "Guncelle", ozet(b));
            dto = b.Dto();
        }
        await hub.Clients.Group(BildirimHub.KurumGrubu(o.KurumId)).SendAsync("BasvuruGuncellendi", dto);
        return yanit?.Invoke(dto) ?? Results.Json(dto);
    }

}
