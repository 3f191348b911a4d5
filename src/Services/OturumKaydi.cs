/*
 * Immutable positional record of three strings (KurumKodu, Eposta, RefreshToken), compared by
 * value.
 */
namespace ObsaRel.Desktop.Services;

public record OturumKaydi(string KurumKodu, string Eposta, string RefreshToken);
