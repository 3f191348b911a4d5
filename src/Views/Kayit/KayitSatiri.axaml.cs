using Avalonia.Controls;

namespace ObsaRel.Desktop.Views.Kayit;

/// <summary>Öğrenci kartındaki KAYITLAR listesinin satırı (KayitOzetDto).</summary>
public partial class KayitSatiri : UserControl
{
    public KayitSatiri() => InitializeComponent();
}
