using Avalonia.Controls;
using Avalonia.Data;

namespace ObsaRel.Desktop.Views.Rapor;

public partial class RaporlarView : UserControl
{
    private static Control BuildTextItem()
    {
        var textBlock = new TextBlock();
        // Path resolves against each item's DataContext, which must expose Ad.
        textBlock.Bind(TextBlock.TextProperty, new Binding("Ad"));
        return textBlock;
    }
}
