using Avalonia.Controls;

namespace ObsaRel.Desktop.Views.Yetki;

/// <summary>Yetki sayfası: Roller ve Kullanıcılar sekmeleri; içerikleri ViewLocator ile gelir.</summary>
public partial class YetkiView : UserControl
{
    public YetkiView()
    {
        InitializeComponent();
    }
}
