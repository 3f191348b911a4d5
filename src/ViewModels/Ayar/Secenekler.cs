/*
 * Two label-and-key option records whose ToString gives the label for display in pickers.
 */
namespace ObsaRel.Desktop.ViewModels.Ayar;

public record VarlikSecenek(string Etiket, string Varlik)
{
    public override string ToString() => Etiket;
}

public record ListeSecenek(string Etiket, string Anahtar)
{
    public override string ToString() => Etiket;
}
