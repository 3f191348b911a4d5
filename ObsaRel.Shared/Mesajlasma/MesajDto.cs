namespace ObsaRel.Shared.Mesajlasma;

public record MesajDto(Guid Id, Guid GonderenId, Guid AliciId, string Metin, DateTime Tarih, bool Okundu, bool BenGonderdim);
