namespace ObsaRel.Shared.Kayit;

/// <summary>Geçerliliği dolan ya da dolmak üzere olan belge; KalanGun dolmuşsa eksidir.</summary>
public record YenilemeFirsatiDto(string OgrenciAdi, string Telefon, string EgitimAdi, string BelgeNo,
    DateTime GecerlilikSonu, int KalanGun, bool SuresiDoldu);

/// <summary>Sertifikalandıran kuruma gönderilecek dönem listesinin bir satırı.</summary>
public record KurumListesiSatiri(string OgrenciAdi, string? TcNo, string Telefon, string EgitimAdi,
    DateTime KayitTarihi, SertifikaDurumu SertifikaDurumu);
