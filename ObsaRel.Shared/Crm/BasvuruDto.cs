namespace ObsaRel.Shared.Crm;

public record BasvuruDto(Guid Id, string? Ad, string Telefon);
