#pragma warning disable 1591
namespace ObsaRel.Desktop.Views.Crm
{
    /// <summary>
    /// BasvurularView
    /// </summary>
    public partial class BasvurularView : global::Avalonia.Controls.UserControl
    {
        private partial class XamlClosure_6
        {
            /// <summary>
            /// Each call builds a new TextBlock with its own binding.
            /// </summary>
            public static object Build_1(global::System.IServiceProvider serviceProvider)
            {
                global::Avalonia.Controls.TextBlock textBlock = new global::Avalonia.Controls.TextBlock();
                // Initialization stays open until EndInit, so the binding is attached before the
                // element counts as initialized.
                textBlock.BeginInit();
                // The property is read through an INotifyPropertyChanged accessor, so the text
                // updates whenever the source raises a change.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension binding = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(
                    new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                        .Property(CompiledAvaloniaXaml.XamlIlHelpers.cgh(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build());
                global::Avalonia.AvaloniaObjectExtensions.Bind(textBlock, global::Avalonia.Controls.TextBlock.TextProperty, binding);
                textBlock.EndInit();
                return textBlock;
            }
        }
    }
}
#pragma warning restore 1591
