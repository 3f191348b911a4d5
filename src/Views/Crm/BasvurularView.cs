namespace ObsaRel.Desktop.Views.Crm
{
    /// <summary>
    /// BasvurularView
    /// </summary>
    public partial class BasvurularView : global::Avalonia.Controls.UserControl
    {
        /// <summary>
        /// Each call builds a new TextBlock with its own binding (the status filter's name).
        /// </summary>
        private static global::Avalonia.Controls.Control DurumFiltreSablonu() =>
            new global::Avalonia.Controls.TextBlock
            {
                [!global::Avalonia.Controls.TextBlock.TextProperty] = new global::Avalonia.Data.Binding("Ad")
            };
    }
}
