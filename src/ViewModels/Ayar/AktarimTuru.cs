/*
 * Describes one import kind; ToString returns Ad so list controls show the name.
 */
namespace ObsaRel.Desktop.ViewModels.Ayar;

public record AktarimTuru(
    string Ad, string Url,
    string SablonDosya, string[] SablonBaslik, string[] SablonOrnek, string Aciklama)
{
    public override string ToString() => Ad;
}
