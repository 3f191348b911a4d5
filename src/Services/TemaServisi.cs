/*
 * Applies the light or dark theme variant, stores the choice as the word Dark or Light in a text
 * file, and recolours the accent resources from one hex colour. Every public method returns early
 * when there is no Application; Degistir then returns false.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Styling;

namespace ObsaRel.Desktop.Services;

/// <summary>Aydınlık/karanlık tema ve kurumun marka rengi; tema seçimi çalıştırmalar arasında saklanır.</summary>
public static class TemaServisi
{
    private const string VarsayilanRenk = "#3B82F6";
    private static string Dosya => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "ObsaRel", "tema.txt");

    public static bool KaranlikMi => Application.Current?.ActualThemeVariant == ThemeVariant.Dark;

    public static void KayitliTemayiUygula()
    {
        if (Application.Current is null) return;
        // No file means dark, and any stored text other than Light also gives dark.
        var kayit = File.Exists(Dosya) ? File.ReadAllText(Dosya).Trim() : "Dark";
        Application.Current.RequestedThemeVariant = kayit == "Light" ? ThemeVariant.Light : ThemeVariant.Dark;
    }

    /// <summary>Temayı çevirir, seçimi saklar; yeni durum karanlık mı döner.</summary>
    public static bool Degistir()
    {
        if (Application.Current is null) return false;
        // Flips from the variant actually in effect, not from the one that was requested.
        var karanlik = !KaranlikMi;
        Application.Current.RequestedThemeVariant = karanlik ? ThemeVariant.Dark : ThemeVariant.Light;
        Directory.CreateDirectory(Path.GetDirectoryName(Dosya)!);
        File.WriteAllText(Dosya, karanlik ? "Dark" : "Light");
        return karanlik;
    }

    /// <summary>Vurgu fırçası ve sistem vurgu renklerini kurumun rengine çeker; null varsayılana döner.</summary>
    public static void MarkaRenkUygula(string? hex)
    {
        var kaynaklar = Application.Current?.Resources;
        if (kaynaklar is null) return;
        // A null or unparsable input falls back to the default colour.
        if (!Color.TryParse(hex ?? VarsayilanRenk, out var renk)) renk = Color.Parse(VarsayilanRenk);
        kaynaklar["VurguFirca"] = new SolidColorBrush(renk);
        kaynaklar["SystemAccentColor"] = renk;
        // Darker shades move 15, 30 and 45 percent toward black; lighter ones move 20, 40 and 60
        // percent toward white.
        kaynaklar["SystemAccentColorDark1"] = Karistir(renk, Colors.Black, 0.15);
        kaynaklar["SystemAccentColorDark2"] = Karistir(renk, Colors.Black, 0.30);
        kaynaklar["SystemAccentColorDark3"] = Karistir(renk, Colors.Black, 0.45);
        kaynaklar["SystemAccentColorLight1"] = Karistir(renk, Colors.White, 0.20);
        kaynaklar["SystemAccentColorLight2"] = Karistir(renk, Colors.White, 0.40);
        kaynaklar["SystemAccentColorLight3"] = Karistir(renk, Colors.White, 0.60);
    }

    /// <summary>
    /// Mixes each channel linearly, and the byte cast truncates: R 200 toward white at 0.20 gives
    /// 200 + 55 × 0.2 = 211. The result is always opaque.
    /// </summary>
    private static Color Karistir(Color a, Color b, double oran) => Color.FromRgb(
        (byte)(a.R + (b.R - a.R) * oran), (byte)(a.G + (b.G - a.G) * oran), (byte)(a.B + (b.B - a.B) * oran));
}
