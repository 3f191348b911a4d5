using Avalonia.Controls;
using Avalonia.Data;

namespace ObsaRel.Desktop.Views.Crm;

public partial class BasvurularView : UserControl
{
    /// <summary>
    /// Each call builds a new TextBlock with its own binding (the status filter's name).
    /// </summary>
    private static Control DurumFiltreSablonu() =>
        new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Ad")
        };
}
