// Deneme sunucusu (stand-in): öğrenci kartları, kayıtlar (taksit planıyla), sertifika, belge, birleştirme ve iptal.
using System.Globalization;
using ObsaRel.Shared.Kayit;

namespace ObsaRel.Api;

public partial class Kurum
{
    /// <summary>Otomatik makbuz numarasının ön eki ("ÖNEK-YIL-0001"); boşsa numara verilmez.</summary>
    public string? MakbuzOnEk { get; set; } = "MKB";
    /// <summary>İptalde kesinti boş bırakılınca iade tutarına uygulanan oran (0..100).</summary>
    public decimal? IadeKesintiYuzde { get; set; } = 10;
    /// <summary>Yıl başına son verilen makbuz sırası.</summary>
    public Dictionary<int, int> MakbuzSiralari { get; set; } = [];
}

public class Ogrenci
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid KurumId { get; set; }
    public string AdSoyad { get; set; } = "";
    public string Telefon { get; set; } = "";
    public string? TcNo { get; set; }
    public string? Eposta { get; set; }
    /// <summary>Başka karta birleştirilen çift kart listeden kalkar.</summary>
    public bool Arsivde { get; set; }
}

/// <summary>Öğrencinin bir eğitime kaydı; eğitim adı ve süresi kayıt anındaki hâliyle saklanır.</summary>
public class Kayit
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid KurumId { get; set; }
    public Guid OgrenciId { get; set; }
    public Guid EgitimId { get; set; }
    public string EgitimAdi { get; set; } = "";
    /// <summary>Belge geçerliliği boş girilince bu süreden hesaplanır; null ise belge süresizdir.</summary>
    public int? BelgeSuresiAy { get; set; }
    public DateTime KayitTarihi { get; set; }
    /// <summary>Kaydı açan kullanıcı: başvurusu atanmamış kayıt onun performansına, şubesinin gelirine yazılır.</summary>
    public Guid KaydedenId { get; set; }
    public decimal Ucret { get; set; }
    public bool IptalEdildi { get; set; }
    public string? IptalGerekcesi { get; set; }
    public SertifikaDurumu SertifikaDurumu { get; set; }
    public string? BelgeNo { get; set; }
    public DateTime? BelgeVerilis { get; set; }
    public DateTime? BelgeGecerlilikSonu { get; set; }
}

public class Taksit
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid KayitId { get; set; }
    public int Sira { get; set; }
    public DateTime VadeTarihi { get; set; }
    public decimal Tutar { get; set; }
    public decimal OdenenTutar { get; set; }
    public DateTime? SozTarihi { get; set; }
    /// <summary>İptalde ödenmemiş taksit kapanır: borç olmaktan çıkar.</summary>
    public bool Kapali { get; set; }

    public decimal Kalan => Kapali ? 0 : Tutar - OdenenTutar;
}

/// <summary>Tahsilat (iade eksi tutarla); kasa ve ödeme geçmişi bundan okunur.</summary>
public class Odeme
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid KurumId { get; set; }
    public Guid KayitId { get; set; }
    public DateTime Tarih { get; set; }
    public decimal Tutar { get; set; }
    public OdemeYontemi Yontem { get; set; }
    public string? MakbuzNo { get; set; }
    public string Aciklama { get; set; } = "";
    public string KullaniciAdi { get; set; } = "";
}

public partial class Depo
{
    public List<Ogrenci> Ogrenciler { get; set; } = [];
    public List<Kayit> Kayitlar { get; set; } = [];
    public List<Taksit> Taksitler { get; set; } = [];
    public List<Odeme> Odemeler { get; set; } = [];

    public decimal KayitKalan(Kayit k) => k.IptalEdildi ? 0 : Taksitler.Where(t => t.KayitId == k.Id).Sum(t => t.Kalan);

    /// <summary>
    /// Öğrenciyi (yeniyse ekleyerek) bir eğitime kaydeder: peşinat bugün tarihli tahsilat olur, kalan
    /// taksitlere bölünür (kuruş artığı son taksitte), vadeler ilk vadeden itibaren aylıktır.
    /// Başvuru dönüşümü ve toplu aktarım da bunu kullanır.
    /// </summary>
    public Kayit KayitAc(Guid kurumId, Ogrenci ogrenci, Guid egitimId, string egitimAdi, int? belgeSuresiAy,
        decimal ucret, decimal pesinat, int taksitSayisi, DateTime ilkVade, Oturum o)
    {
        lock (Kilit)
        {
            if (!Ogrenciler.Contains(ogrenci))
            {
                ogrenci.KurumId = kurumId;
                Ogrenciler.Add(ogrenci);
                Denetle(o, "Ogrenci", "Ekle", ogrenci.AdSoyad);
            }
            var kayit = new Kayit
            {
                KurumId = kurumId, OgrenciId = ogrenci.Id, EgitimId = egitimId, EgitimAdi = egitimAdi,
                BelgeSuresiAy = belgeSuresiAy, KayitTarihi = DateTime.Now, KaydedenId = o.KullaniciId, Ucret = ucret
            };
            Kayitlar.Add(kayit);
            Denetle(o, "Kayit", "Ekle", $"{ogrenci.AdSoyad} · {egitimAdi} · {ucret:N2} ₺");
            var kalan = ucret - pesinat;
            var n = kalan > 0 ? Math.Max(1, taksitSayisi) : 0;
            for (var i = 0; i < n; i++)
            {
                var tutar = i < n - 1 ? Math.Round(kalan / n, 2) : kalan - Math.Round(kalan / n, 2) * (n - 1);
                Taksitler.Add(new Taksit { KayitId = kayit.Id, Sira = i + 1, VadeTarihi = ilkVade.Date.AddMonths(i), Tutar = tutar });
            }
            if (pesinat > 0)
                OdemeEkle(kayit, pesinat, OdemeYontemi.Nakit, null, "Peşinat", o);
            return kayit;
        }
    }

    /// <summary>Ödeme satırı yazar; makbuz no verilmemişse kurum ön ekiyle sıradakini verir.</summary>
    public Odeme OdemeEkle(Kayit kayit, decimal tutar, OdemeYontemi yontem, string? makbuzNo, string aciklama, Oturum o)
    {
        lock (Kilit)
        {
            var kurum = Kurumlar.First(k => k.Id == kayit.KurumId);
            if (makbuzNo is null && tutar > 0 && !string.IsNullOrWhiteSpace(kurum.MakbuzOnEk))
            {
                var yil = DateTime.Now.Year;
                kurum.MakbuzSiralari[yil] = kurum.MakbuzSiralari.GetValueOrDefault(yil) + 1;
                makbuzNo = $"{kurum.MakbuzOnEk.Trim()}-{yil}-{kurum.MakbuzSiralari[yil]:0000}";
            }
            var odeme = new Odeme
            {
                KurumId = kayit.KurumId, KayitId = kayit.Id, Tarih = DateTime.Now, Tutar = tutar, Yontem = yontem,
                MakbuzNo = makbuzNo, Aciklama = aciklama, KullaniciAdi = o.AdSoyad
            };
            Odemeler.Add(odeme);
            Denetle(o, "Odeme", "Ekle", $"{tutar:N2} ₺ · {aciklama}" + (makbuzNo is null ? "" : $" · Makbuz {makbuzNo}"));
            return odeme;
        }
    }

    public OgrenciDto OgrenciDto(Ogrenci g)
    {
        var kayitlar = Kayitlar.Where(k => k.OgrenciId == g.Id).ToList();
        return new(g.Id, g.AdSoyad, g.Telefon, g.TcNo, g.Eposta, kayitlar.Count, kayitlar.Sum(KayitKalan));
    }
}

public class KayitUcNoktalari : IUcNoktaGrubu
{
    private static readonly CultureInfo Tr = new("tr-TR");

    public void Esle(WebApplication app)
    {
        var ogrenciler = app.MapGroup("/api/kayit/ogrenciler");
        ogrenciler.MapGet("/", (string? arama, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            var metin = arama?.Trim() ?? "";
            var rakamlar = new string(metin.Where(char.IsDigit).ToArray());
            bool Uyar(Ogrenci g) => metin.Length == 0
                || Tr.CompareInfo.IndexOf(g.AdSoyad, metin, CompareOptions.IgnoreCase) >= 0
                || (rakamlar.Length > 0 && (new string(g.Telefon.Where(char.IsDigit).ToArray()).Contains(rakamlar)
                                            || (g.TcNo ?? "").Contains(rakamlar)));
            lock (depo.Kilit)
                return Results.Json(depo.Ogrenciler.Where(g => g.KurumId == o.KurumId && !g.Arsivde && Uyar(g))
                    .OrderBy(g => g.AdSoyad, StringComparer.Create(Tr, true)).Select(depo.OgrenciDto).ToList());
        }).Izin("Ogrenciler");

        ogrenciler.MapGet("/{id:guid}", (Guid id, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            lock (depo.Kilit)
            {
                if (OgrenciBul(depo, o, id) is null) return Yanit.Hata(404, "Öğrenci bulunamadı.");
                var kayitlar = depo.Kayitlar.Where(k => k.OgrenciId == id).OrderByDescending(k => k.KayitTarihi)
                    .Select(k => new KayitOzetDto(k.Id, k.EgitimAdi, k.KayitTarihi, k.Ucret, depo.KayitKalan(k),
                        k.IptalEdildi, k.SertifikaDurumu, k.BelgeNo, k.BelgeVerilis, k.BelgeGecerlilikSonu)).ToList();
                return Results.Json(new OgrenciDetayDto(kayitlar));
            }
        }).Izin("Ogrenciler");

        ogrenciler.MapPut("/{id:guid}", (Guid id, OgrenciGuncelleIstek istek, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            if (string.IsNullOrWhiteSpace(istek.AdSoyad)) return Yanit.Hata(400, "Ad soyad gereklidir.");
            var tc = istek.TcNo?.Trim();
            if (tc is { Length: > 0 } && (tc.Length != 11 || !tc.All(char.IsDigit)))
                return Yanit.Hata(400, "TC kimlik numarası 11 haneli olmalıdır.");
            lock (depo.Kilit)
            {
                var g = OgrenciBul(depo, o, id);
                if (g is null) return Yanit.Hata(404, "Öğrenci bulunamadı.");
                g.AdSoyad = istek.AdSoyad.Trim();
                g.Telefon = istek.Telefon?.Trim() ?? "";
                g.TcNo = string.IsNullOrEmpty(tc) ? null : tc;
                g.Eposta = Yanit.Bosa(istek.Eposta);
                depo.Denetle(o, "Ogrenci", "Guncelle", g.AdSoyad);
            }
            return Yanit.Tamam();
        }).Izin("Ogrenciler.Duzenle");

        ogrenciler.MapPost("/{id:guid}/birlestir", (Guid id, OgrenciBirlestirIstek istek, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            if (istek.BirlestirilecekOgrenciId == id) return Yanit.Hata(400, "Bir öğrenci kendisiyle birleştirilemez.");
            lock (depo.Kilit)
            {
                var hedef = OgrenciBul(depo, o, id);
                var cift = OgrenciBul(depo, o, istek.BirlestirilecekOgrenciId);
                if (hedef is null || cift is null) return Yanit.Hata(404, "Öğrenci bulunamadı.");
                foreach (var k in depo.Kayitlar.Where(k => k.OgrenciId == cift.Id)) k.OgrenciId = hedef.Id;
                depo.OzelAlanDegerleriniTasi("Ogrenci", cift.Id, hedef.Id);
                cift.Arsivde = true;
                depo.Denetle(o, "Ogrenci", "Birlestir", $"{cift.AdSoyad} → {hedef.AdSoyad}");
                return Results.Json(depo.OgrenciDto(hedef));
            }
        }).Izin("Ogrenciler.Duzenle");

        var kayitlar = app.MapGroup("/api/kayit/kayitlar/{kayitId:guid}");
        kayitlar.MapPut("/sertifika", (Guid kayitId, SertifikaGuncelleIstek istek, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            if (!Enum.IsDefined(istek.Durum)) return Yanit.Hata(400, "Geçersiz sertifika durumu.");
            lock (depo.Kilit)
            {
                var k = KayitBul(depo, o, kayitId);
                if (k is null) return Yanit.Hata(404, "Kayıt bulunamadı.");
                k.SertifikaDurumu = istek.Durum;
                depo.Denetle(o, "Kayit", "Guncelle", $"{k.EgitimAdi} · sertifika {istek.Durum}");
            }
            return Yanit.Tamam();
        }).Izin("Kayitlar.Duzenle");

        kayitlar.MapPost("/belge", (Guid kayitId, SertifikaKaydetIstek istek, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            if (string.IsNullOrWhiteSpace(istek.BelgeNo)) return Yanit.Hata(400, "Belge numarası zorunludur.");
            var no = istek.BelgeNo.Trim();
            lock (depo.Kilit)
            {
                var k = KayitBul(depo, o, kayitId);
                if (k is null) return Yanit.Hata(404, "Kayıt bulunamadı.");
                // İstemci tarihleri UTC gönderir; kurumun takvim günü olarak saklanır.
                var verilis = istek.VerilisTarihi.ToLocalTime().Date;
                k.BelgeNo = no;
                k.BelgeVerilis = verilis;
                k.BelgeGecerlilikSonu = istek.GecerlilikSonu?.ToLocalTime().Date
                                        ?? (k.BelgeSuresiAy is { } ay ? verilis.AddMonths(ay) : null);
                depo.Denetle(o, "Kayit", "Guncelle", $"{k.EgitimAdi} · belge {no}");
                return Results.Json(new SertifikaDto(no, k.BelgeGecerlilikSonu));
            }
        }).Izin("Kayitlar.Duzenle");

        kayitlar.MapPost("/iptal", (Guid kayitId, KayitIptalIstek istek, HttpContext ctx, Depo depo) =>
        {
            var o = ctx.Oturum();
            if (string.IsNullOrWhiteSpace(istek.Gerekce)) return Yanit.Hata(400, "İptal gerekçesi zorunludur.");
            if (istek.IadeTutari < 0) return Yanit.Hata(400, "İade tutarı eksi olamaz.");
            lock (depo.Kilit)
            {
                var k = KayitBul(depo, o, kayitId);
                if (k is null) return Yanit.Hata(404, "Kayıt bulunamadı.");
                if (k.IptalEdildi) return Yanit.Hata(400, "Kayıt zaten iptal edilmiş.");
                var odenen = depo.Odemeler.Where(x => x.KayitId == k.Id).Sum(x => x.Tutar);
                if (istek.IadeTutari > odenen) return Yanit.Hata(400, $"İade tutarı ödenen tutarı ({odenen:N2} ₺) aşamaz.");
                var oran = depo.Kurumlar.First(x => x.Id == o.KurumId).IadeKesintiYuzde ?? 0;
                var kesinti = istek.Kesinti ?? Math.Round(istek.IadeTutari * oran / 100, 2);
                if (kesinti < 0 || kesinti > istek.IadeTutari)
                    return Yanit.Hata(400, "Kesinti sıfır ile iade tutarı arasında olmalıdır.");
                var net = istek.IadeTutari - kesinti;
                k.IptalEdildi = true;
                k.IptalGerekcesi = istek.Gerekce.Trim();
                foreach (var t in depo.Taksitler.Where(t => t.KayitId == k.Id && t.Kalan > 0))
                {
                    t.Kapali = true;
                    depo.Denetle(o, "Taksit", "Kapat", $"{k.EgitimAdi} · taksit {t.Sira}");
                }
                if (net > 0) depo.OdemeEkle(k, -net, OdemeYontemi.Nakit, null, "İade · " + k.IptalGerekcesi, o);
                depo.Denetle(o, "Kayit", "Iptal", $"{k.EgitimAdi} · {k.IptalGerekcesi} · kesinti {kesinti:N2} ₺, net iade {net:N2} ₺");
                return Results.Json(new { kesinti, netIade = net });
            }
        }).Izin("Kayitlar.IptalIade");
    }

    private static Ogrenci? OgrenciBul(Depo depo, Oturum o, Guid id) =>
        depo.Ogrenciler.FirstOrDefault(g => g.Id == id && g.KurumId == o.KurumId && !g.Arsivde);

    public static Kayit? KayitBul(Depo depo, Oturum o, Guid id) =>
        depo.Kayitlar.FirstOrDefault(k => k.Id == id && k.KurumId == o.KurumId);
}
