/*
 * Immutable positional record holding one row's Baslik, Sayi, Toplam, Yuzde and Renk.
 */
namespace ObsaRel.Desktop.ViewModels.Rapor;

/// <summary>
/// Record equality compares all five values, so identical rows are equal.
/// </summary>
public record HuniSatiri(
    string Baslik,
    int Sayi,
    double Toplam,
    string Yuzde,
    string Renk);
