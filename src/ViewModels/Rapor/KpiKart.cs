namespace ObsaRel.Desktop.ViewModels.Rapor;

/// <summary>
/// Dashboard KPI kartlarýndaki tek bir kart  baþlýk, deðer, alt bilgi,
/// ikon ve vurgu rengi tutan saf data kaydý (record).
/// </summary>
public record KpiKart(
    string Baslik,
    string Deger,
    string AltBilgi,
    string Ikon,
    string Renk
);
