/*
 * Wraps one custom-field value for editing. The constructor copies the definition from the DTO and
 * parses the stored text into the single backing field that matches the type. The Mi flags let the
 * view choose an editor. Deger turns the edit back into the server's text form, and ZorunluAmaBos
 * checks required fields against that result.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaRel.Shared.OzelAlan;

namespace ObsaRel.Desktop.ViewModels;

// Özel alanın ekranda düzenlenebilir satırı. Tipe göre ekranda metin kutusu, tarih seçici, seçim ya da
// anahtar çıkar; kaydetmek için değer sunucunun beklediği metne geri çevrilir.
public partial class OzelAlanSatiri : ObservableObject
{
    [ObservableProperty] private string _metinDeger = "";
    [ObservableProperty] private DateTimeOffset? _tarihDeger;
    [ObservableProperty] private string? _secimDeger;
    /// <summary>
    /// Mantik rows always yield Evet or Hayır, so a required toggle never counts as empty.
    /// </summary>
    [ObservableProperty] private bool _mantikDeger;

    public OzelAlanSatiri(OzelAlanDegerDto dto)
    {
        TanimId = dto.TanimId;
        Ad = dto.Ad;
        Tip = dto.Tip;
        Zorunlu = dto.Zorunlu;
        Secenekler = new ObservableCollection<string>(dto.Secenekler);

        switch (dto.Tip)
        {
            case OzelAlanTipi.Tarih:
                // Parsing uses the current culture; null or unparseable text leaves the picker
                // empty instead of throwing.
                if (DateTime.TryParse(dto.Deger, out var t))
                    _tarihDeger = new DateTimeOffset(t);
                break;
            case OzelAlanTipi.Secim:
                _secimDeger = dto.Deger;
                break;
            case OzelAlanTipi.Mantik:
                // Only the exact text "Evet" gives true; null or any other text gives false.
                _mantikDeger = dto.Deger == "Evet";
                break;
            default:
                // Metin, Sayi, CokSatirMetin and any other type use the text box, with null
                // becoming empty.
                _metinDeger = dto.Deger ?? "";
                break;
        }
    }

    public Guid TanimId { get; }
    public string Ad { get; }
    public OzelAlanTipi Tip { get; }
    public bool Zorunlu { get; }
    public ObservableCollection<string> Secenekler { get; }

    /// <summary>
    /// A required field named Ad shows as "Ad *".
    /// </summary>
    public string Baslik => Zorunlu ? Ad + " *" : Ad;
    public bool MetinMi => Tip is OzelAlanTipi.Metin or OzelAlanTipi.Sayi or OzelAlanTipi.CokSatirMetin;
    public bool TarihMi => Tip == OzelAlanTipi.Tarih;
    public bool SecimMi => Tip == OzelAlanTipi.Secim;
    public bool MantikMi => Tip == OzelAlanTipi.Mantik;

    // Sunucuya giden biçim: tarih yyyy-MM-dd, anahtar "Evet"/"Hayır". Boş metin null döner.
    public string? Deger => Tip switch
    {
        OzelAlanTipi.Tarih => TarihDeger?.Date.ToString("yyyy-MM-dd"),
        OzelAlanTipi.Secim => SecimDeger,
        OzelAlanTipi.Mantik => MantikDeger ? "Evet" : "Hayır",
        _ => string.IsNullOrWhiteSpace(MetinDeger) ? null : MetinDeger.Trim(),
    };

    // Kaydetmeden önce zorunlu boşları işaretlemek için görünüm bunu kullanır.
    public bool ZorunluAmaBos => Zorunlu && string.IsNullOrWhiteSpace(Deger);
}
