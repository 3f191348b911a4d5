namespace ObsaRel.Shared.Rapor;

/// <summary>Bir satış personelinin dönem özeti; hedef girilmemişse hedefler null.</summary>
public record PerformansSatiri(string AdSoyad, int AramaSayisi, int UlasilanSayisi, int KayitSayisi, decimal Ciro,
    int? KayitHedefi, decimal? CiroHedefi);

/// <summary>Dönemde açılan başvuruların bugünkü durumlarına göre sayıları; Toplam altısının toplamıdır.</summary>
public record HuniDto(int Toplam, int Yeni, int Arandi, int Ulasilamadi, int Ilgileniyor, int KayitOldu, int Vazgecti);

public record KaynakSatiri(string Kaynak, int Basvuru, int Kayit);

public record KayipSatiri(string Neden, int Sayi);

/// <summary>Ay: görünen etiket (ör. "2026-05"); Tutar: o ayın tahsilatı.</summary>
public record AylikGelir(string Ay, decimal Tutar);

/// <summary>Dönem tahsilatı, vadesi gelmemiş ve vadesi geçmiş taksit kalanları, aylık tahsilat.</summary>
public record GelirDto(decimal Tahsilat, decimal BekleyenTaksit, decimal GecikenBorc, List<AylikGelir> Aylik);

/// <summary>Sertifikalandıran kuruma göre kayıtların sertifika durumu sayıları.</summary>
public record SertifikaSatiri(string Kurum, int Bekliyor, int Tamamlandi, int Basildi, int TeslimEdildi);
