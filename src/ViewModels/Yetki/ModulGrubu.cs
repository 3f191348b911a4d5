/*
 * Pairs a Modul string with its list of IzinSatiri rows.
 */
using System.Net.Http.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaRel.Shared.Dtos;

namespace ObsaRel.Desktop.ViewModels.Yetki
{
    /// <summary>
    /// Record equality compares Satirlar by list reference, not by element contents.
    /// </summary>
    public record ModulGrubu(string Modul, List<IzinSatiri> Satirlar);
}
