/*
 * Four positional records with value equality: two pair a title string with an enum value, two
 * hold decimal amounts.
 */
using ObsaRel.Shared.Kayit;

namespace ObsaRel.Desktop.ViewModels.Kayit;

public record SertifikaSecenek(string Baslik, SertifikaDurumu Durum);
public record IptalSonucu(decimal Kesinti, decimal NetIade);
public record TahsilatSonucu(decimal Kalan, string MakbuzNo);
public record YontemSecenek(string Baslik, OdemeYontemi Yontem);
