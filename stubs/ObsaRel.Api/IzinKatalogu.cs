// Deneme sunucusunun (stand-in) izin kataloğu: istemcinin sınadığı anahtarlar ve menü ön ekleri.
using ObsaRel.Shared.Yetki;

namespace ObsaRel.Api;

public static class IzinKatalogu
{
    public static readonly IReadOnlyList<IzinTanimi> Tumu =
    [
        new("Başvurular", "Basvurular.Goruntule", "Görüntüle"),
        new("Başvurular", "Basvurular.Ata", "Ata"),
        new("Başvurular", "Basvurular.Ara", "Arama kaydı"),
        new("Başvurular", "Basvurular.NotEkle", "Not ekle"),
        new("Kayıtlar", "Kayitlar.Olustur", "Kayıt oluştur"),
        new("Kayıtlar", "Kayitlar.Duzenle", "Düzenle"),
        new("Kayıtlar", "Kayitlar.IptalIade", "İptal ve iade"),
        new("Öğrenciler", "Ogrenciler.Goruntule", "Görüntüle"),
        new("Öğrenciler", "Ogrenciler.Duzenle", "Düzenle"),
        new("Ödemeler", "Odemeler.Goruntule", "Görüntüle"),
        new("Ödemeler", "Odemeler.TahsilatGir", "Tahsilat gir"),
        new("Katalog", "Katalog.Goruntule", "Görüntüle"),
        new("Katalog", "Katalog.Duzenle", "Düzenle"),
        new("Raporlar", "Raporlar.Performans", "Performans"),
        new("Raporlar", "Raporlar.Huni", "Huni ve kaynaklar"),
        new("Raporlar", "Raporlar.Gelir", "Gelir"),
        new("Raporlar", "Raporlar.Sertifika", "Sertifika"),
        new("Mesajlar", "Mesajlar.Kullan", "Mesajlaş"),
        new("İnsan Kaynakları", "Ik.Goruntule", "Görüntüle"),
        new("Yetki", "Yetki.Yonet", "Roller ve kullanıcılar"),
        new("Ayarlar", "Ayarlar.KurumOzellestir", "Kurum özelleştir"),
        new("Duyurular", "Duyurular.Yonet", "Yönet"),
        new("Veri Aktarımı", "Aktarim.Yap", "Aktar"),
        new("Günlükler", "Denetim.Goruntule", "Görüntüle"),
        new("Platform", "Platform.KurumYonet", "Kurumları yönet (yalnız satıcı)"),
    ];
}
