// Deneme sunucusunun (stand-in) bellekteki kayıtları; her alan kendi alanlarını kısmi sınıfla ekler.
namespace ObsaRel.Api;

public partial class Kurum
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Kod { get; set; } = "";
    public string Ad { get; set; } = "";
    public bool Aktif { get; set; } = true;
    public bool SaticiMi { get; set; }
    public List<string> Moduller { get; set; } = [];
    public int? KullaniciLimiti { get; set; }
    public string? VurguRenk { get; set; }
}

public partial class Kullanici
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid KurumId { get; set; }
    public string Eposta { get; set; } = "";
    public string AdSoyad { get; set; } = "";
    public string SifreOzeti { get; set; } = "";
    public Guid RolId { get; set; }
    public Guid? SubeId { get; set; }
    public bool Aktif { get; set; } = true;
}

public partial class Rol
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid KurumId { get; set; }
    public string Ad { get; set; } = "";
    public bool SistemRolu { get; set; }
    /// <summary>Tohum verisinde: izin kataloğunun tamamı verilir.</summary>
    public bool TumIzinler { get; set; }
    public List<RolIzni> Izinler { get; set; } = [];
}

public class RolIzni
{
    public string Anahtar { get; set; } = "";
    public int Kapsam { get; set; }
}

/// <summary>Açık bir oturum: belirteçler ve girişteki izinlerin anlık kopyası.</summary>
public class Oturum
{
    public string ErisimBelirteci { get; set; } = "";
    public string YenilemeBelirteci { get; set; } = "";
    public DateTime ErisimBitis { get; set; }
    public Guid KullaniciId { get; set; }
    public Guid KurumId { get; set; }
    public string AdSoyad { get; set; } = "";
    public Guid RolId { get; set; }
    public List<string> Izinler { get; set; } = [];
}

public class DenetimKaydi
{
    public Guid KurumId { get; set; }
    public DateTime Zaman { get; set; }
    public string Kullanici { get; set; } = "";
    public string Varlik { get; set; } = "";
    public string Islem { get; set; } = "";
    public string Ozet { get; set; } = "";
}
