/*
 * Enums for leave kinds and for approval state: pending, approved, rejected.
 */
namespace ObsaRel.Shared.Ik;

public enum IzinTuru { Yillik, Mazeret, Rapor, Ucretsiz }

public enum OnayDurumu { Bekliyor, Onaylandi, Reddedildi }
