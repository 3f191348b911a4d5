/*
 * Holds the roles page code-behind and a converter that names a permission scope. Kendi shows own
 * records and Hepsi shows all. Anything else, null included, shows none.
 */
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using ObsaRel.Shared.Yetki;

namespace ObsaRel.Desktop.Views.Yetki;

public partial class RollerView : UserControl
{
    public RollerView()
    {
        InitializeComponent();
    }
}

/// <summary>İzin kapsamının ekrandaki adı.</summary>
public class KapsamAdiDonusturucu : IValueConverter
{
    public static readonly KapsamAdiDonusturucu Ornek = new();

    /// <summary>
    /// An IzinKapsami value without a case here reads as none on screen.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        IzinKapsami.Kendi => "Kendi kayıtları",
        IzinKapsami.Hepsi => "Tümü",
        _ => "Yok"
    };

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        BindingOperations.DoNothing;
}
