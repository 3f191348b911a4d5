namespace ObsaRel.Shared.Listeler;

/// <summary>Kurumun düzenlenebilir listelerinin öğesi (Liste: VazgecmeNedeni, BelgeTuru, Pozisyon).</summary>
public record ListeOgesiDto(Guid Id, string Liste, string Deger, int Sira, bool Aktif);

public record ListeOgeKaydetIstek(string Liste, string Deger, int Sira, bool Aktif);
