namespace ObsaRel.Shared.Dtos;

/// <summary>Denetim günlüğünün bir olayı: kim, ne zaman, hangi kayıtta ne yaptı.</summary>
public record DenetimSatiri(DateTime Zaman, string Eylem, string Varlik, string Kullanici, string DegisenAlanlar);

/// <summary>Bir webhook isteğinin sonucu.</summary>
public enum WebhookSonucu { Islendi, YenidenIslendi, ImzaHatasi, BozukMesaj }

/// <summary>Webhook günlüğünün bir isteği; MesajOzeti ham içeriğin kısaltılmışıdır.</summary>
public record WebhookGunlukSatiri(Guid Id, DateTime Zaman, bool Basarili, WebhookSonucu Sonuc, string? Telefon, string? Hata, string MesajOzeti);
