using ObsaRel.Shared.Dtos;

namespace ObsaRel.Shared.Crm;

/// <summary>Sayısal değeri istekte ve yanıtta gider (durum=3 gibi).</summary>
public enum BasvuruDurumu { Yeni, Arandi, UlasilamadiSonrakiGun, Ilgililiyor, KayitOldu, Vazgecti }

/// <summary>Başvurunun mesajları (eskiden yeniye) ve arama geçmişi (yeniden eskiye).</summary>
public record BasvuruDetayDto(List<MesajDto> Mesajlar, List<AramaDto> Aramalar);

/// <summary>Bir arama kaydı: arayan, sonuç durumu, not, tekrar arama günü ve vazgeçme nedeni.</summary>
public record AramaDto(DateTime Tarih, string Arayan, BasvuruDurumu Durum, string? Not, DateTime? TekrarAramaTarihi,
    string? VazgecmeNedeni);

/// <summary>Başvurunun atanabileceği kullanıcı.</summary>
public record KullaniciOzetDto(Guid Id, string AdSoyad);

public record BasvuruOlusturIstek(string Telefon, string? Ad, string? Kaynak, string? Mesaj);

public record BasvuruGuncelleIstek(string? Ad, bool KvkkRiza, bool PazarlamaIzni, Guid? EgitimId);

/// <summary>KullaniciId null: atama kaldırılır.</summary>
public record AtamaIstek(Guid? KullaniciId);

/// <summary>TekrarAramaTarihi UTC gelir; vazgeçme nedeni yalnız Vazgecti için zorunlu ve geçerlidir.</summary>
public record AramaEkleIstek(string? Not, BasvuruDurumu YeniDurum, DateTime? TekrarAramaTarihi, Guid? VazgecmeNedeniId);
