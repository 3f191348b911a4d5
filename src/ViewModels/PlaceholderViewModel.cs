using CommunityToolkit.Mvvm.ComponentModel;

namespace ObsaRel.Desktop.ViewModels;

// Henüz tam kurulmamış sayfalar için şimdilik geçici ekran
public class PlaceholderViewModel(string baslik, string aciklama) : ObservableObject
{
    /// <summary>
    /// Both values are fixed at construction and never raise change notifications.
    /// </summary>
    public string Baslik { get; } = baslik;
    public string Aciklama { get; } = aciklama;
}
