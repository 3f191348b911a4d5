using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using ObsaRel.Desktop.ViewModels;
using ObsaRel.Desktop.ViewModels.Kayit;
using CommunityToolkit.Mvvm.Input;

namespace ObsaRel.Desktop.Views.Kayit;

public partial class OgrencilerView : UserControl
{
    public OgrencilerView() => InitializeComponent();

    private static readonly FuncDataTemplate<object> TekSatirSablonu = new((_, _) =>
        new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("AdSoyad")
        });

    /// <summary>
    /// The lambda runs once per item, so every list entry gets its own controls even though this
    /// template is a shared static field.
    /// </summary>
    private static readonly FuncDataTemplate<object> IkiSatirSablonu = new((_, _) =>
        new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children =
            {
                new TextBlock
                {
                    // The string path is resolved against each item's DataContext at runtime, so a
                    // renamed property leaves the text empty.
                    [!TextBlock.TextProperty] = new Binding("AdSoyad")
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("OgrenciNo"),
                    Opacity = 0.6,
                    FontSize = 11,
                    VerticalAlignment = VerticalAlignment.Center
                }
            }
        });
}
