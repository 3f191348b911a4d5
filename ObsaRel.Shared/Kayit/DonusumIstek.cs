namespace ObsaRel.Shared.Kayit;

/// <summary>
/// Başvurudan öğrenci kaydı: öğrenci telefonla ya da TC ile bulunur, yoksa açılır. Peşinat bugünün
/// ödemesidir, kalan TaksitSayisi taksite bölünür; IlkVade verilmezse ilk taksit bir ay sonradır.
/// </summary>
public record DonusumIstek(Guid BasvuruId, string AdSoyad, string? TcNo, string? Eposta, Guid EgitimId, decimal Ucret,
    decimal Pesinat, int TaksitSayisi, DateTime? IlkVade);
