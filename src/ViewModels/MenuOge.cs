/*
 * Immutable value record of three required strings and one optional string that defaults to null.
 */
namespace ObsaRel.Desktop.ViewModels;

public record MenuOge(string Baslik, string IzinOnEki, string Ikon, string? Modul = null);
