namespace ObsaRel.Shared.Yetki;

/// <summary>Bir iznin kapsamı, erişimsizden tam erişime.</summary>
public enum IzinKapsami { Yok = 0, Kendi = 1, Hepsi = 2 }

/// <summary>İzin kataloğunun bir girişi; Modul matristeki grup başlığıdır.</summary>
public record IzinTanimi(string Modul, string Anahtar, string Eylem);

public record RolIzinDto(string IzinAnahtari, IzinKapsami Kapsam);

public record RolKaydetIstek(string Ad, string? Aciklama, List<RolIzinDto> Izinler);
