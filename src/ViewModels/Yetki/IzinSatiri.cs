/*
 * A permission row in the roles matrix: a fixed key and action, plus an observable scope that
 * starts at Yok.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaRel.Shared.Yetki;

namespace ObsaRel.Desktop.ViewModels.Yetki;

/// <summary>Yetki/Roller izin matrisinde bir izin satırı.</summary>
public partial class IzinSatiri : ObservableObject
{
    public IzinSatiri(string anahtar, string eylem)
    {
        Anahtar = anahtar;
        Eylem = eylem;
    }

    public string Anahtar { get; }

    public string Eylem { get; }

    [ObservableProperty] private IzinKapsami _kapsam = IzinKapsami.Yok;

    /// <summary>
    /// One static list holds the three scope choices that every row offers.
    /// </summary>
    public static IReadOnlyList<IzinKapsami> KapsamSecenekleri { get; } =
        [IzinKapsami.Yok, IzinKapsami.Kendi, IzinKapsami.Hepsi];
}
