namespace ObsaRel.Shared.Kayit;

public record TaksitDto(Guid Id, DateTime VadeTarihi, DateTime? OdemeSozuTarihi, decimal OdenenTutar, decimal Tutar);

/// <summary>Ödeme geçmişi satırı; Kaynak yöntem ve tahsil eden kullanıcıdır.</summary>
public record OdemeKaydiDto(DateTime Tarih, decimal Tutar, string Aciklama, string Kaynak);

public record OdemePlaniDto(List<TaksitDto> Taksitler, List<OdemeKaydiDto> Odemeler);

/// <summary>Taksit verilmezse en eski açık taksitten düşülür; makbuz no boşsa kurum ön ekiyle verilir.</summary>
public record TahsilatIstek(Guid KayitId, Guid? TaksitId, decimal Tutar, OdemeYontemi Yontem, string? MakbuzNo,
    string? Aciklama);

/// <summary>Null tarih sözü siler.</summary>
public record SozIstek(DateTime? SozTarihi);

/// <summary>Vadesi geçmiş (Gecikti) ya da 7 gün içinde gelecek açık taksit.</summary>
public record BorcSatiriDto(string OgrenciAdi, string Telefon, string Aciklama, decimal Tutar, decimal Kalan,
    DateTime VadeTarihi, DateTime? OdemeSozuTarihi, bool Gecikti);

/// <summary>Bugünkü kasa hareketi; yöntem ekranda yazıldığı gibi gelir.</summary>
public record KasaSatiriDto(DateTime Tarih, decimal Tutar, string OgrenciAdi, string Aciklama, string OdemeYontemi,
    string KullaniciAdi);
