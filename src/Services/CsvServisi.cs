/*
 * Shows Avalonia file pickers on the main window and returns the chosen local path, or null when
 * there is no main window or the dialog is cancelled. KaydetAsync also writes the given rows as
 * semicolon-separated UTF-8 text.
 */
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;

namespace ObsaRel.Desktop.Services;

/// <summary>CSV dışa aktarma yardımcıları (Avalonia depolama seçicisi).</summary>
public static class CsvServisi
{
    /// <summary>Satırları (ilk satır başlık) noktalı virgüllü CSV olarak kaydeder; kaydedilen yolu döner, iptalde null.</summary>
    public static async Task<string?> KaydetAsync(string dosyaAdi, IEnumerable<string[]> satirlar)
    {
        var pencere = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        if (pencere is null) return null;
        var sonuc = await pencere.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "CSV olarak kaydet",
            SuggestedFileName = dosyaAdi,
            FileTypeChoices = new[] { new FilePickerFileType("CSV") { Patterns = new[] { "*.csv" } } }
        });
        // TryGetLocalPath gives null for storage that has no local file path, which is treated the
        // same as a cancel.
        var yol = sonuc?.TryGetLocalPath();
        if (yol is null) return null;
        var icerik = new StringBuilder();
        foreach (var satir in satirlar)
            icerik.AppendLine(string.Join(';', satir.Select(Hucre)));
        // The true argument writes a UTF-8 byte order mark at the start of the file.
        await File.WriteAllTextAsync(yol, icerik.ToString(), new UTF8Encoding(true));
        return yol;
    }

    /// <summary>CSV dosyası seçtirir; yolu döner, iptalde null.</summary>
    public static async Task<string?> AcAsync()
    {
        var pencere = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        if (pencere is null) return null;
        var sonuc = await pencere.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Aktarılacak CSV dosyasını seçin",
            AllowMultiple = false,
            FileTypeFilter = new[] { new FilePickerFileType("CSV") { Patterns = new[] { "*.csv" } } }
        });
        // A cancelled picker returns an empty list, so only the first file is used when one was
        // chosen.
        return sonuc.Count > 0 ? sonuc[0].TryGetLocalPath() : null;
    }

    /// <summary>Kurum logosu için resim dosyası seçtirir; yolu döner, iptalde null.</summary>
    public static async Task<string?> ResimAcAsync()
    {
        var pencere = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        if (pencere is null) return null;
        var sonuc = await pencere.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Kurum logosunu seçin",
            AllowMultiple = false,
            FileTypeFilter = new[] { new FilePickerFileType("Resim") { Patterns = new[] { "*.png", "*.jpg", "*.jpeg" } } }
        });
        return sonuc.Count > 0 ? sonuc[0].TryGetLocalPath() : null;
    }

    /// <summary>
    /// A cell is quoted when it holds a semicolon, a quote or a newline, and its inner quotes are
    /// doubled. Example: a;b becomes "a;b", and 5" becomes "5""".
    /// </summary>
    private static string Hucre(string deger) =>
        deger.Contains(';') || deger.Contains('"') || deger.Contains('\n')
            ? "\"" + deger.Replace("\"", "\"\"") + "\""
            : deger;
}
