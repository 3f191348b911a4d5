namespace ObsaRel.Shared.Platform;

/// <summary>Satıcı yönetimindeki kurum listesi satırı; boş Moduller tüm modüller açık demektir.</summary>
public record KurumOzetDto(
    Guid Id,
    string Kod,
    string Ad,
    bool Aktif,
    bool SaticiMi,
    string? WebhookSecret,
    List<string> Moduller,
    int? KullaniciLimiti);

public record KurumOlusturIstek(string Kod, string Ad, string AdminEposta, string AdminSifre, string? WebhookSecret, List<string> Moduller);

public record KurumGuncelleIstek(string Ad, bool Aktif, string? WebhookSecret);

/// <summary>KullaniciLimiti null: sınırsız.</summary>
public record LisansGuncelleIstek(List<string> Moduller, int? KullaniciLimiti);

/// <summary>Kurum özelleştirmesi (ayarlar sayfası); boş alanlar null gelir, LogoVar yalnız okunur (logo kendi uç noktalarından).</summary>
public record KurumOzellestirmeDto(string? GorunenAd, string? VurguRenk, string? MakbuzOnEk, decimal? IadeKesintiYuzde,
    string? KvkkMetni, bool LogoVar);
