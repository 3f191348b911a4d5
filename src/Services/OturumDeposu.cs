/*
 * Saves, reads and deletes a remembered session as JSON in a per-user file; reads fall back to
 * null, so a corrupt file counts as no session.
 */
using System.Text.Json;

namespace ObsaRel.Desktop.Services;

/// <summary>"Beni hatırla" oturumunu kullanıcının uygulama verisi klasöründe bir dosyada tutar.</summary>
public static class OturumDeposu
{
    private static string Dosya => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "ObsaRel", "oturum.json");

    public static bool Var => File.Exists(Dosya);

    public static OturumKaydi? Oku()
    {
        // Any read or parse error yields null, the same as a missing file.
        try { return Var ? JsonSerializer.Deserialize<OturumKaydi>(File.ReadAllText(Dosya)) : null; }
        catch { return null; }
    }

    public static void Kaydet(OturumKaydi kayit)
    {
        // The app subfolder is created first, and WriteAllText then replaces any earlier session.
        Directory.CreateDirectory(Path.GetDirectoryName(Dosya)!);
        File.WriteAllText(Dosya, JsonSerializer.Serialize(kayit));
    }

    public static void Temizle()
    {
        if (Var) File.Delete(Dosya);
    }
}
