/*
 * Defines an immutable record of six strings and two flags, compared by value.
 */
namespace ObsaRel.Desktop.ViewModels
{
    public record BildirimGoster(string Kaynak, string Baslik, string Detay, string Renk, string Ikon, string Anahtar, bool Okundu, bool KapatilabilirMi);
}
