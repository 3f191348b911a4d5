/*
 * Pairs a display string with an IzinTuru value; record equality compares both fields.
 */
using ObsaRel.Shared.Ik;

namespace ObsaRel.Desktop.ViewModels.Ik;

public record IzinTurSecenek(string Baslik, IzinTuru Tur);
