/*
 * A fixed list of licensable modules, each pairing a key with a display title.
 */
namespace ObsaRel.Shared.Platform;

/// <summary>Lisanslanabilen modüllerin tek listesi: anahtar ve başlık.</summary>
public static class ModulKatalogu
{
    /// <summary>
    /// Eight entries in a fixed order; Anahtar is the key string and Baslik the title shown to
    /// users.
    /// </summary>
    public static readonly IReadOnlyList<(string Anahtar, string Baslik)> Tumu =
    [
        ("Crm", "Başvuru Havuzu (CRM)"),
        ("Kayit", "Öğrenci ve Kayıt"),
        ("Odeme", "Tahsilat ve Borç Takibi"),
        ("Katalog", "Katalog ve Fiyat Listesi"),
        ("Rapor", "Raporlar"),
        ("Mesaj", "Mesajlaşma"),
        ("Ik", "İnsan Kaynakları"),
        ("Aktarim", "Veri Aktarımı"),
    ];
}
