namespace ObsaRel.Shared.Kayit;

/// <summary>Sayısal değerleri sırasıyla gider (0..3); rapor filtresi de bu sırayı kullanır.</summary>
public enum SertifikaDurumu { Bekliyor, Tamamlandi, Basildi, TeslimEdildi }

public enum OdemeYontemi { Nakit, Havale, KrediKarti }

/// <summary>Liste satırı ve kart: kayıt sayısı ve iptal edilmemiş kayıtların kalan borcu.</summary>
public record OgrenciDto(Guid Id, string AdSoyad, string Telefon, string? TcNo, string? Eposta,
    int KayitSayisi, decimal BakiyeBorc);

public record OgrenciDetayDto(List<KayitOzetDto> Kayitlar);

/// <summary>Öğrencinin bir kaydı: eğitim, anlaşılan ücret (Tutar), kalan, sertifika ve belge künyesi.</summary>
public record KayitOzetDto(Guid Id, string EgitimAdi, DateTime KayitTarihi, decimal Tutar, decimal KalanTutar,
    bool IptalEdildi, SertifikaDurumu SertifikaDurumu, string? BelgeNo, DateTime? BelgeVerilis,
    DateTime? BelgeGecerlilikSonu);

public record OgrenciGuncelleIstek(string AdSoyad, string? TcNo, string? Eposta, string Telefon);

/// <summary>Çift kart: kayıtları bu karta taşınır, kendisi arşive kalkar.</summary>
public record OgrenciBirlestirIstek(Guid BirlestirilecekOgrenciId);

public record SertifikaGuncelleIstek(SertifikaDurumu Durum);

/// <summary>Tarihler UTC gider; geçerlilik boşsa eğitimin süresinden hesaplanır.</summary>
public record SertifikaKaydetIstek(string BelgeNo, DateTime VerilisTarihi, DateTime? GecerlilikSonu);

public record SertifikaDto(string BelgeNo, DateTime? GecerlilikSonu);

/// <summary>Kesinti boşsa kurumun iade kesinti oranı uygulanır.</summary>
public record KayitIptalIstek(string Gerekce, decimal IadeTutari, decimal? Kesinti);
