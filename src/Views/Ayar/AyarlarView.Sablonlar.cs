/*
 * Defines code-built Avalonia templates for the settings view: a horizontal items panel with round
 * color buttons, plus text and row templates for items exposing Aciklama, Tur/Baslik/Olusturma and
 * Deger. Each template creates new controls per item, and its bindings resolve against that item.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace ObsaRel.Desktop.Views.Ayar;

/// <summary>Ayarlar Sayfası - Kurum ayarlarını düzenleme</summary>
public partial class AyarlarView : UserControl
{
    /// <summary>
    /// Items panel that lays the color items out in a row with 8 px gaps.
    /// </summary>
    public static readonly FuncTemplate<Panel?> RenkPaneliSablonu = new(() => new StackPanel
    {
        Orientation = Orientation.Horizontal,
        Spacing = 8
    });

    /// <summary>
    /// A path-less Binding targets the item itself, so the item is used as both the background
    /// brush and the command parameter. The command is looked up on the nearest ItemsControl's
    /// DataContext, not on the item. A corner radius of half the 30 px size makes the button a
    /// circle.
    /// </summary>
    public static readonly FuncDataTemplate<object> RenkButonuSablonu = new((_, _) => new Button
    {
        Width = 30,
        Height = 30,
        CornerRadius = new CornerRadius(15),
        Padding = new Thickness(0),
        [!Button.BackgroundProperty] = new Binding(),
        [!Button.CommandProperty] = new Binding("DataContext.RenkSecCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
        },
        [!Button.CommandParameterProperty] = new Binding()
    });

    public static readonly FuncDataTemplate<object> AciklamaSablonu = new((_, _) => new TextBlock
    {
        [!TextBlock.TextProperty] = new Binding("Aciklama")
    });

    public static readonly FuncDataTemplate<object> DuyuruSablonu = new((_, _) => new Grid
    {
        ColumnDefinitions = new ColumnDefinitions("Auto,*"),
        Margin = new Thickness(2, 3),
        Children =
        {
            new Border
            {
                // An 8 px dot with radius 4 is a circle, placed in the Auto column and colored
                // from Tur by the converter.
                [Grid.ColumnProperty] = 0,
                Width = 8,
                Height = 8,
                CornerRadius = new CornerRadius(4),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0),
                [!Border.BackgroundProperty] = new Binding("Tur") { Converter = DuyuruRenkDonusturucu.Ornek }
            },
            new StackPanel
            {
                [Grid.ColumnProperty] = 1,
                Spacing = 1,
                Children =
                {
                    new TextBlock
                    {
                        // Long titles are cut with an ellipsis rather than wrapped.
                        [!TextBlock.TextProperty] = new Binding("Baslik"),
                        FontSize = 12.5,
                        FontWeight = FontWeight.SemiBold,
                        TextTrimming = TextTrimming.CharacterEllipsis
                    },
                    new TextBlock
                    {
                        FontSize = 10.5,
                        Opacity = 0.6,
                        [!TextBlock.TextProperty] = new Binding("Olusturma") { StringFormat = "{0:dd.MM.yyyy HH:mm}" }
                    }
                }
            }
        }
    });

    /// <summary>
    /// Shows the item's Deger property as plain text.
    /// </summary>
    public static readonly FuncDataTemplate<object> DegerSablonu = new((_, _) => new TextBlock
    {
        [!TextBlock.TextProperty] = new Binding("Deger")
    });
}
