/*
 * Branch records: the shape read from the server and the save request.
 */
namespace ObsaRel.Shared.Dtos;

public record SubeDto(Guid Id, string Ad, string? Adres, string? Telefon);

public record SubeKaydetIstek(string Ad, string? Adres, string? Telefon);
