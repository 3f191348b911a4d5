/*
 * Role and user records for permission management: a role carries its permissions as key and scope
 * pairs, and user creation takes an initial password while a reset is its own request.
 */
using ObsaRel.Shared.Yetki;

namespace ObsaRel.Shared.Dtos;

public record RolDto(Guid Id, string Ad, string? Aciklama, bool SistemRolu, List<RolIzinDto> Izinler);

public record KullaniciDto(Guid Id, string Eposta, string AdSoyad, Guid RolId, Guid? SubeId, bool Aktif);

public record KullaniciOlusturIstek(string Eposta, string AdSoyad, string Sifre, Guid RolId, Guid? SubeId);

public record KullaniciGuncelleIstek(string AdSoyad, Guid RolId, bool Aktif, Guid? SubeId);

public record SifreSifirlaIstek(string YeniSifre);
