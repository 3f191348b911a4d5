namespace ObsaRel.Shared.Dtos;

public record GirisIstek(string KurumKodu, string Eposta, string Sifre);

public record YenilemeIstek(string KurumKodu, string RefreshToken);

/// <summary>Giriş ve yenileme yanıtı: belirteçler, kullanıcı, izin anahtarları, kurumun lisanslı modülleri ve satıcı kurumu olup olmadığı.</summary>
public record GirisYanit(
    string AccessToken,
    string RefreshToken,
    string KurumKodu,
    string Eposta,
    Guid KullaniciId,
    string AdSoyad,
    string Rol,
    string? VurguRenk,
    List<string> Izinler,
    List<string> Moduller,
    bool SaticiMi);
