/*
 * Drives the data-migration screen: the user picks one of the two import types in Turler, saves
 * its CSV template, chooses a filled-in file, and sends it to that type's endpoint, first as a
 * preview and then for real. Both runs go through CalistirAsync, which uploads the file with
 * uygula=false or uygula=true. It then copies the returned summary into the counters and the
 * Satirlar rows. Changing the type or the file clears earlier results through Sifirla, so the
 * results on screen belong to the current selection.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaRel.Desktop.Services;
using ObsaRel.Shared.Aktarim;

namespace ObsaRel.Desktop.ViewModels.Ayar;

/// <summary>
/// Eski sistemden veri taşıma.
/// Akış: türü seç → şablonu indir → doldur (Excel'de, CSV olarak kaydet) → dosyayı seç →
/// Önizleme (uygula=false) → sonuç incelenir → Aktarımı uygula (uygula=true).
/// </summary>
public partial class AktarimViewModel : ObservableObject
{
    private readonly ApiClient _api;

    // EgitimAdi kolonu serbest metin: katalogdaki eğitim adlarıyla birebir eşleşmelidir.
    public static IReadOnlyList<AktarimTuru> Turler { get; } =
    [
        new("Öğrenciler + kayıtlar", "/api/aktarim/ogrenciler", "ogrenci-aktarim-sablonu.csv",
            ["AdSoyad", "Telefon", "TcNo", "Eposta", "EgitimAdi", "AnlasilanUcret", "OdenenTutar", "KalanTaksit", "IlkVade"],
            ["Ayşe Yılmaz", "0532 111 22 33", "11111111110", "ayse@ornek.com",
             "İş Güvenliği Uzmanlığı", "12.500", "2.500", "4", "01.09.2026"],
            "Eski sistemdeki öğrencileri kayıtları, ödenen tutarı ve kalan borcun taksit planıyla birlikte taşır. " +
            "EgitimAdi katalogdaki eğitim adıyla birebir eşleşmelidir; ödenen tutar bugün tarihli tahsilat olarak işlenir."),
        new("Başvuru havuzu", "/api/aktarim/basvurular", "basvuru-aktarim-sablonu.csv",
            ["Telefon", "Ad", "Kaynak"],
            ["0506 111 22 33", "Mehmet Demir", "Instagram"],
            "Bekleyen adayları başvuru havuzuna alır. Telefon numarası zaten havuzda olan satırlar atlanır; " +
            "kaynak adı yoksa otomatik açılır."),
    ];

    /// <summary>
    /// Starts on the first type, the student records import.
    /// </summary>
    [ObservableProperty] AktarimTuru _secilenTur = Turler[0];
    [ObservableProperty] string? _dosyaYolu;
    [ObservableProperty] string? _durum;
    [ObservableProperty] bool _mesgul;
    [ObservableProperty] bool _uygulanabilir;   // önizleme sonucu varken "Aktarımı uygula" açılır
    [ObservableProperty] bool _ozetVar;
    [ObservableProperty] int _toplam;
    [ObservableProperty] int _basarili;
    [ObservableProperty] int _atlanan;
    [ObservableProperty] int _hatali;

    /// <summary>
    /// Holds the per-row results of the last successful preview or apply run.
    /// </summary>
    public ObservableCollection<AktarimSatirSonucu> Satirlar { get; } = new();

    public AktarimViewModel(ApiClient api) => _api = api;

    public string? DosyaAdi => DosyaYolu is null ? null : Path.GetFileName(DosyaYolu);
    public bool DosyaSecili => DosyaYolu is not null;

    /// <summary>
    /// When the path is already null, OnDosyaYoluChanged is not raised, so this direct Sifirla call
    /// is what still clears old results on a type switch.
    /// </summary>
    partial void OnSecilenTurChanged(AktarimTuru value)
    { DosyaYolu = null; Sifirla(); }

    /// <summary>
    /// DosyaAdi and DosyaSecili are computed from the path, so their change notices must be raised
    /// here by hand.
    /// </summary>
    partial void OnDosyaYoluChanged(string? value)
    { OnPropertyChanged(nameof(DosyaAdi)); OnPropertyChanged(nameof(DosyaSecili)); Sifirla(); }

    private void Sifirla()
    {
        // The counters keep their old values; setting OzetVar to false is what hides them.
        Satirlar.Clear();
        Uygulanabilir = false;
        OzetVar = false;
        Durum = null;
    }

    [RelayCommand]
    private async Task SablonIndirAsync()
    {
        // The saved template has two rows: the header row, then one sample row.
        string? yol = await CsvServisi.KaydetAsync(SecilenTur.SablonDosya, [SecilenTur.SablonBaslik, SecilenTur.SablonOrnek]);
        if (yol is not null)
            Durum = "Şablon kaydedildi: " + yol + " — Excel'de doldurup CSV olarak kaydedin.";
    }

    [RelayCommand]
    private async Task DosyaSecAsync()
    {
        string? yol = await CsvServisi.AcAsync();
        if (yol is not null) DosyaYolu = yol;
    }

    [RelayCommand]
    private Task OnizleAsync() => CalistirAsync(false);

    [RelayCommand]
    private Task UygulaAsync() => CalistirAsync(true);

    private async Task CalistirAsync(bool uygula)
    {
        if (DosyaYolu is null) { Durum = "Önce bir CSV dosyası seçin."; return; }
        Mesgul = true;
        // The form dictionary is empty; only the file and the uygula query flag are sent.
        var sonuc = await _api.UploadAsync<AktarimOzeti>(
            SecilenTur.Url + "?uygula=" + (uygula ? "true" : "false"), DosyaYolu, new Dictionary<string, string>());
        Mesgul = false;
        // Mesgul is cleared before this check, so it is reset on failure too; earlier rows and
        // counters stay as they were.
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }

        var ozet = sonuc.Veri!;
        Satirlar.Clear();
        foreach (var s in ozet.Satirlar) Satirlar.Add(s);
        Toplam = ozet.Toplam; Basarili = ozet.Basarili; Atlanan = ozet.Atlanan; Hatali = ozet.Hatali;
        OzetVar = true;
        // Apply opens only after a preview with at least one successful row. For example, a
        // preview with Basarili = 3 sets it to true, while any apply run sets it to false, so
        // another preview is needed before applying again.
        Uygulanabilir = !uygula && ozet.Basarili > 0;
        Durum = uygula
            ? $"Aktarım tamamlandı: {ozet.Basarili} eklendi, {ozet.Atlanan} atlandı, {ozet.Hatali} hatalı satır."
            : ozet.Basarili > 0
                ? $"Önizleme hazır: {ozet.Basarili} satır eklenecek. Sorun yoksa \"Aktarımı uygula\" ile yazın."
                : "Önizlemede eklenebilir satır bulunamadı; hataları düzeltip yeniden deneyin.";
    }
}
