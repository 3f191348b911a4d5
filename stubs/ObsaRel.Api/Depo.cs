// Deneme sunucusunun (stand-in) bellekteki deposu; her alan kendi listelerini kısmi sınıfla ekler.
using System.Security.Cryptography;
using System.Text.Json;

namespace ObsaRel.Api;

public partial class Depo
{
    /// <summary>Tüm okuma/yazmalar bu kilit altında yapılır.</summary>
    public readonly object Kilit = new();
    public TimeSpan ErisimSuresi { get; set; } = TimeSpan.FromMinutes(15);

    public List<Kurum> Kurumlar { get; set; } = [];
    public List<Rol> Roller { get; set; } = [];
    public List<Kullanici> Kullanicilar { get; set; } = [];
    public List<Oturum> Oturumlar { get; } = [];
    public List<DenetimKaydi> Denetimler { get; } = [];

    private static readonly JsonSerializerOptions JsonAyar = new(JsonSerializerDefaults.Web);

    public static Depo Yukle(string yol)
    {
        var depo = JsonSerializer.Deserialize<Depo>(File.ReadAllText(yol), JsonAyar)!;
        foreach (var rol in depo.Roller.Where(r => r.TumIzinler))
            rol.Izinler = IzinKatalogu.Tumu.Select(i => new RolIzni { Anahtar = i.Anahtar, Kapsam = 2 }).ToList();
        return depo;
    }

    public Oturum? OturumBul(string? erisimBelirteci)
    {
        if (string.IsNullOrEmpty(erisimBelirteci)) return null;
        lock (Kilit)
            return Oturumlar.FirstOrDefault(o => o.ErisimBelirteci == erisimBelirteci && o.ErisimBitis > DateTime.UtcNow);
    }

    /// <summary>Her ekleme, güncelleme ve silme bir denetim satırı yazar.</summary>
    public void Denetle(Oturum oturum, string varlik, string islem, string ozet)
    {
        lock (Kilit)
            Denetimler.Add(new DenetimKaydi
            {
                KurumId = oturum.KurumId, Zaman = DateTime.Now, Kullanici = oturum.AdSoyad,
                Varlik = varlik, Islem = islem, Ozet = ozet
            });
    }

    public static string YeniBelirtec() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
}

/// <summary>Şifreler tuzlu PBKDF2 özeti olarak saklanır: "tuz:özet" (base64).</summary>
public static class Sifre
{
    private const int Tur = 100_000;

    public static string Ozetle(string sifre)
    {
        var tuz = RandomNumberGenerator.GetBytes(16);
        var ozet = Rfc2898DeriveBytes.Pbkdf2(sifre, tuz, Tur, HashAlgorithmName.SHA256, 32);
        return Convert.ToBase64String(tuz) + ":" + Convert.ToBase64String(ozet);
    }

    public static bool Dogrula(string sifre, string kayit)
    {
        var parcalar = kayit.Split(':');
        if (parcalar.Length != 2) return false;
        var ozet = Rfc2898DeriveBytes.Pbkdf2(sifre, Convert.FromBase64String(parcalar[0]), Tur, HashAlgorithmName.SHA256, 32);
        return CryptographicOperations.FixedTimeEquals(ozet, Convert.FromBase64String(parcalar[1]));
    }
}
