namespace ObsaRel.Shared.Mesajlasma;

/// <summary>BenGonderdim, listeyi isteyen kullanıcıya göredir; istemci canlı gelende yeniden hesaplar.</summary>
public record MesajDto(Guid Id, Guid GonderenId, Guid AliciId, string Icerik, DateTime Tarih, bool Okundu, bool BenGonderdim);

/// <summary>Kurumun başka bir kullanıcısı: çevrimiçi durumu ve ondan gelen okunmamış mesaj sayısı.</summary>
public record SohbetKisiDto(Guid KullaniciId, string AdSoyad, string? Rol, bool Cevrimici, int OkunmamisSayisi);

public record MesajGonderIstek(Guid AliciId, string Icerik);
