/*
 * Holds one selectable module row with a fixed name and title, plus a Secili flag that raises
 * change notifications for binding.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaRel.Desktop.Services;
using ObsaRel.Shared.Dtos;

namespace ObsaRel.Desktop.ViewModels.Ayar;

/// <summary>Seçilebilir modül satırı.</summary>
public partial class ModulSecim : ObservableObject
{
    public ModulSecim(string ad, string baslik) { Ad = ad; Baslik = baslik; }
    public string Ad { get; }
    public string Baslik { get; }

    [ObservableProperty]
    private bool _secili;
}
