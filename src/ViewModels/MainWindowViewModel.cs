using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaRel.Desktop.Services;
using ObsaRel.Shared.Crm;
using ObsaRel.Shared.Dtos;

namespace ObsaRel.Desktop.ViewModels;

public partial class MainWindowViewModel : ObservableObject
{
    private static readonly System.Globalization.CultureInfo Tr = new("tr-TR");

    private readonly ApiClient _api = new();
    private readonly BildirimServisi _bildirim = new();
    private readonly GuncellemeServisi _guncelleme = new();
    private bool _olaylarBagli;

    [ObservableProperty]
    private ObservableObject? _current;

    [ObservableProperty]
    private string _saat = "";

    [ObservableProperty]
    private string _tarih = "";

    [ObservableProperty]
    private string? _kullaniciBilgisi;

    [ObservableProperty]
    private BildirimViewModel? _bildirimler;

    public MainWindowViewModel()
    {
        var login = new LoginViewModel(_api, GirisBasarili);
        _current = login;
        // Started without awaiting so the constructor returns and the login screen shows at once;
        // the result lands later through the callback.
        login.OtomatikGirisDeneAsync();
        _guncelleme.KontrolEtAsync();

        // Yenilenen erişim anahtarını (otomatik tazeleme) kalıcı oturuma yaz
        _api.OturumYenilendi += yanit =>
        {
            // Only overwrites an existing saved session, so a token refresh never persists a login
            // the user chose not to remember.
            if (OturumDeposu.Var)
                OturumDeposu.Kaydet(new OturumKaydi(yanit.KurumKodu, yanit.Eposta, yanit.RefreshToken));
        };

        SaatiGuncelle();
        var saatZamanlayicisi = new Avalonia.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        saatZamanlayicisi.Tick += (_, _) => SaatiGuncelle();
        saatZamanlayicisi.Start();
    }

    private void SaatiGuncelle()
    {
        var now = DateTime.Now;
        Saat = now.ToString("HH:mm:ss");
        // The date uses Turkish month and day names, while the clock uses the current culture with
        // the same 24-hour pattern.
        Tarih = now.ToString("dd MMMM yyyy, dddd", Tr);
    }

    /// <summary>Başarılı girişte kurumun markasını uygular ve ana ekrana geçer.</summary>
    private void GirisBasarili(GirisYanit oturum, bool beniHatirla)
    {
        // Brand colour is applied first so the shell built below opens already themed.
        TemaServisi.MarkaRenkUygula(oturum.VurguRenk);

        if (beniHatirla)
            OturumDeposu.Kaydet(new OturumKaydi(oturum.KurumKodu, oturum.Eposta, oturum.RefreshToken));
        else
            OturumDeposu.Temizle();

        // Bildirim bağlantısını (yeniden) başlat; erişim anahtarı canlı okunur
        _bildirim.BaslatAsync(_api.SunucuAdresi, () => _api.Oturum?.AccessToken);
        // Yeni başvuru gelince tepsi bildirimi gösterilir; olaylar yalnız bir kez bağlanır ki her girişte çoğalmasın.
        if (!_olaylarBagli)
        {
            // Falls back to the phone number when the applicant has no name.
            _bildirim.YeniBasvuru += (BasvuruDto dto) =>
                TepsiServisi.YeniBasvuruBildir(dto.Ad ?? dto.Telefon);
            // Sessiz güncelleme inince "Kapatın ve yenisi aktif olsun" haberi (UI iş parçacığında)
            _guncelleme.GuncellemeHazir += surum =>
                Avalonia.Threading.Dispatcher.UIThread.Post(() => Bildirimler?.GuncellemeGeldi(surum));
            _olaylarBagli = true;
        }

        KullaniciBilgisi = $"{oturum.AdSoyad}  ·  {oturum.Rol}";
        Bildirimler = new BildirimViewModel(_api, _guncelleme);
        Current = new ShellViewModel(_api, _bildirim, _guncelleme, oturum, Cikis);
    }

    private void Cikis()
    {
        TemaServisi.MarkaRenkUygula(null);       // çıkınca varsayılan renge dön
        OturumDeposu.Temizle();                  // kayıtlı oturumu unut
        _bildirim.DurdurAsync();                 // oturum bitince bildirim bağlantısını kes
        // Runs before the API logout, so the stored session and notification link are dropped even
        // if the logout step throws.
        TepsiServisi.SayaciSifirla();            // üstte asılı yeni-görüşme sayacını sil
        var oturum = _api.Oturum;
        _api.CikisYap();
        KullaniciBilgisi = null;
        Bildirimler = null;                      // zil giriş ekranında kalmasın
        // The store was just cleared, so the fresh login view model takes the institution code and
        // e-mail from the session that ended.
        Current = new LoginViewModel(_api, GirisBasarili)
            { KurumKodu = oturum?.KurumKodu ?? "", Eposta = oturum?.Eposta ?? "" };
    }
}
