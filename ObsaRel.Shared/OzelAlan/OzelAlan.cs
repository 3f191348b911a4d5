namespace ObsaRel.Shared.OzelAlan;

public enum OzelAlanTipi
{
    Metin = 0,
    Sayi = 1,
    Tarih = 2,
    Secim = 3,
    Mantik = 4,
    CokSatirMetin = 5
}

/// <summary>Varlık: "Ogrenci" ya da "Basvuru".</summary>
public record OzelAlanTanimDto(Guid Id, string Ad, OzelAlanTipi Tip, bool Zorunlu);

/// <summary>Seçenekler yalnız seçim listesinde dolu gelir.</summary>
public record OzelAlanKaydetIstek(string Varlik, string Ad, OzelAlanTipi Tip, bool Zorunlu, int Sira,
    List<string>? Secenekler);

/// <summary>Bir kartın bir alanı: tanımı ve değeri (tarih yyyy-MM-dd, evet/hayır "Evet"/"Hayır").</summary>
public record OzelAlanDegerDto(Guid TanimId, string Ad, OzelAlanTipi Tip, bool Zorunlu, List<string> Secenekler,
    string? Deger);

public record OzelAlanDegeriIstek(Guid TanimId, string? Deger);

public record OzelAlanDegerKaydetIstek(List<OzelAlanDegeriIstek> Degerler);
