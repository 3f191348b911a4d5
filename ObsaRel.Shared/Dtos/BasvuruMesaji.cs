namespace ObsaRel.Shared.Dtos;

/// <summary>
/// Başvurunun (WhatsApp) mesajı. Kurum içi sohbetinki ObsaRel.Shared.Mesajlasma.MesajDto'dur; ikisini
/// birlikte açan BildirimServisi'nde ad çakışmasın diye bu Crm'de değil.
/// </summary>
public record MesajDto(string Icerik, DateTime Tarih);
