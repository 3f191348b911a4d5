namespace ObsaRel.Desktop.ViewModels.Rapor;

/// <summary>
/// Dashboard KPI kartlarındaki tek bir kart — başlık, değer, alt bilgi,
/// ikon ve vurgu rengi tutan saf data kaydı (record).
/// </summary>
public record KpiKart(
    string Baslik,
    string Deger,
    string AltBilgi,
    string Ikon,
    string Renk
);
