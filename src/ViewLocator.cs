using Avalonia.Controls;
using Avalonia.Controls.Templates;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ObsaRel.Desktop;

/// <summary>Görünüm modelini adından görünümüne eşler: …ViewModels…XViewModel → …Views…XView.</summary>
public class ViewLocator : IDataTemplate
{
    public Control? Build(object? veri)
    {
        if (veri is null) return null;
        var ad = veri.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        var tur = Type.GetType(ad);
        if (tur is not null) return (Control)Activator.CreateInstance(tur)!;
        return new TextBlock { Text = "Görünüm bulunamadı: " + ad };
    }

    // Yalnız karşılığı olan sayfa modelleri; satır modelleri kendi şablonlarını kullanır.
    public bool Match(object? veri) =>
        veri is ObservableObject && Type.GetType(veri.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal)) is not null;
}
