/*
 * Declares a positional record carrying one string value, Baslik.
 */
namespace ObsaRel.Desktop.ViewModels
{
    /// <summary>
    /// Equality is by value, so instances with equal Baslik compare equal.
    /// </summary>
    public record MenuGrubu(string Baslik);
}
