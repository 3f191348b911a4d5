/*
 * A user control whose layout is built in code, with a static template showing each item's AdSoyad
 * beside a smaller, dimmed Telefon.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;

namespace ObsaRel.Desktop.Views.Kayit;

public partial class OgrencilerView : UserControl
{
    /// <summary>The page is built in code (PopulateLayout); there is no page XAML.</summary>
    public OgrencilerView() => PopulateLayout(this);

    /// <summary>
    /// Both lambda arguments are ignored, and the template is static, so every view shares one
    /// template that reads only the item's inherited DataContext.
    /// </summary>
    private static readonly FuncDataTemplate<object> AdTelefonSablonu = new((_, _) =>
        new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children =
            {
                new TextBlock
                {
                    // The indexer creates a binding that is resolved by property name at runtime,
                    // so a renamed item property is not caught at compile time.
                    [!TextBlock.TextProperty] = new Binding("AdSoyad")
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("Telefon"),
                    Opacity = 0.6,
                    FontSize = 11,
                    VerticalAlignment = VerticalAlignment.Center
                }
            }
        });
}
