using Avalonia.Headless.XUnit;
using ObsaRel.Desktop.ViewModels.Ayar;
using ObsaRel.Desktop.ViewModels.Katalog;
using Xunit;

namespace ObsaRel.Tests;

public class AktarimTestleri
{
    [AvaloniaFact]
    public async Task Denetim_gunlugu_en_yeni_ustte_listelenir_ve_kayit_turune_gore_suzulur()
    {
        await using var sunucu = await DenemeSunucusu.BaslatAsync();
        var (api, oturum) = await DenemeSunucusu.GirisAsync();
        var subeler = new SubelerViewModel(api) { Ad = "Kadıköy" };
        await subeler.KaydetCommand.ExecuteAsync(null);
        var kurumlar = new KurumlarViewModel(api) { Ad = "Halk Eğitim" };
        await kurumlar.KaydetCommand.ExecuteAsync(null);

        var denetim = new DenetimViewModel(api);
        await denetim.YenileCommand.ExecuteAsync(null);
        Assert.Equal(["Kurum", "Sube"], denetim.Liste.Select(s => s.Varlik));
        Assert.Equal("2 olay listeleniyor (en yeni üstte).", denetim.Durum);

        denetim.SecilenVarlik = "Sube";
        await denetim.YenileCommand.ExecuteAsync(null);
        var satir = Assert.Single(denetim.Liste);
        Assert.Equal(("Ekle", "Kadıköy", oturum.AdSoyad), (satir.Eylem, satir.DegisenAlanlar, satir.Kullanici));
        denetim.SecilenVarlik = "Odeme";
        await denetim.YenileCommand.ExecuteAsync(null);
        Assert.Empty(denetim.Liste);
        Assert.Equal("Kayıt bulunamadı.", denetim.Durum);
    }
}
