namespace ObsaRel.Shared.Crm;

/// <summary>
/// Havuzdaki başvuru. Notlar son not (ilk mesaj ya da son görüşme notu); TekrarAramaTarihi yerel
/// günün başıdır.
/// </summary>
public record BasvuruDto(Guid Id, string? Ad, string Telefon, string? Kaynak, BasvuruDurumu Durum, Guid? AtananId,
    Guid? EgitimId, bool KvkkRiza, bool PazarlamaIzni, DateTime OlusturmaTarihi, DateTime? TekrarAramaTarihi, string? Notlar);
