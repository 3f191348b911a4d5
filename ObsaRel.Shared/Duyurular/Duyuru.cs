/*
 * Announcement types: three severity levels, the record listed to a user, and a save request with
 * an optional end date and target role.
 */
namespace ObsaRel.Shared.Duyurular;

public enum DuyuruTuru { Bilgi, Uyari, Kritik }

/// <summary>Okundu, listeyi isteyen kullanıcıya göredir (zil paneli).</summary>
public record DuyuruDto(Guid Id, string Baslik, string Metin, DuyuruTuru Tur, DateTime Olusturma,
    DateTime Baslangic, bool Okundu);

public record DuyuruKaydetIstek(string Baslik, string Icerik, DuyuruTuru Tur, DateTime Baslangic,
    DateTime? Bitis, bool Aktif, Guid? HedefRolId);
