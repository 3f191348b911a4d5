namespace ObsaRel.Shared.Dtos;

/// <summary>Katalogdaki sertifikalandıran / ortak kurum (kiracı kurumla karıştırılmasın).</summary>
public record KurumDto(Guid Id, string Ad, string? Birim, string? Telefon, string? Eposta, string? Notlar);

public record KurumKaydetIstek(string Ad, string? Birim, string? Telefon, string? Eposta, string? Notlar);

/// <summary>Eğitimin bugün geçerli fiyatı (fiyat geçmişinin son satırı).</summary>
public record FiyatDto(decimal EgitimUcreti, decimal BelgeUcreti);

/// <summary>KurumId / KurumAdi eğitimin ortak kurumudur; fiyat girilmemişse GuncelFiyat null.</summary>
public record EgitimDto(Guid Id, string Ad, Guid KurumId, string KurumAdi, string? Kategori, int? SureSaat,
    int? SureAy, bool Aktif, FiyatDto? GuncelFiyat);

/// <summary>Ücret boşsa fiyat değişmez; değişen ücret fiyat geçmişine yeni satır olarak eklenir.</summary>
public record EgitimKaydetIstek(string Ad, Guid KurumId, string? Kategori, int? SureSaat, int? SureAy, bool Aktif,
    decimal? EgitimUcreti, decimal? BelgeUcreti);
