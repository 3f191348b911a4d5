namespace ObsaRel.Shared.Aktarim;

/// <summary>Bir önizlemenin ya da uygulamanın sonucu: sayılar ve satır satır sonuçlar.</summary>
public record AktarimOzeti(int Toplam, int Basarili, int Atlanan, int Hatali, List<AktarimSatirSonucu> Satirlar);

/// <summary>CSV'nin bir satırının sonucu; SatirNo dosyadaki satır numarasıdır (başlık 1. satır).</summary>
public record AktarimSatirSonucu(int SatirNo, string Durum, string Mesaj);

/// <summary>Satır sonuçları; ekranda olduğu gibi gösterilir.</summary>
public static class AktarimSatirDurumu
{
    public const string Eklenecek = "Eklenecek";
    public const string Eklendi = "Eklendi";
    public const string Atlandi = "Atlandı";
    public const string Hata = "Hata";
}
