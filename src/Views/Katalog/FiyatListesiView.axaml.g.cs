#pragma warning disable CS8618
namespace ObsaRel.Desktop.Views.Katalog
{
    /// <summary>
    /// FiyatListesiView
    /// </summary>
    [global::Avalonia.Metadata.InheritsTemplateContentControlAttribute]
    public partial class FiyatListesiView : global::Avalonia.Controls.UserControl
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.7.0")]
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
