/*
 * Drives the login screen. The constructor prefills the institution code and e-mail from the
 * stored session. OtomatikGirisDeneAsync tries a silent login with the stored refresh token, and
 * the GirisAsync command checks the three fields and then calls the API. Both paths hand the
 * response, together with whether to remember the session, to the callback the owner supplies.
 * Failures land in Hata, and Mesgul is set while a call is running.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaRel.Desktop.Services;
using ObsaRel.Shared.Dtos;

namespace ObsaRel.Desktop.ViewModels;

public partial class LoginViewModel : ObservableObject
{
    private readonly ApiClient _api;
    /// <summary>
    /// Receives the login response and the remember-me choice; the owner decides what to persist
    /// and which screen comes next.
    /// </summary>
    private readonly Action<GirisYanit, bool> _girisBasarili;

    /// <summary>Bağlı olunan sunucu (üst bilgide gösterilir).</summary>
    public string SunucuAdresi { get; }

    [ObservableProperty]
    private string _kurumKodu = "";

    [ObservableProperty]
    private string _eposta = "";

    [ObservableProperty]
    private string _sifre = "";

    [ObservableProperty]
    private bool _beniHatirla = true;

    [ObservableProperty]
    private string? _hata;

    [ObservableProperty]
    private string? _bilgi;

    [ObservableProperty]
    private bool _mesgul;

    public LoginViewModel(ApiClient api, Action<GirisYanit, bool> girisBasarili)
    {
        _api = api;
        _girisBasarili = girisBasarili;
        SunucuAdresi = api.SunucuAdresi.Replace("https://", "").Replace("http://", "");
        // Daha önce girilen kuruluş ve e-posta otomatik getirilir
        var son = OturumDeposu.Oku();
        KurumKodu = son?.KurumKodu ?? "";
        Eposta = son?.Eposta ?? "";
    }

    /// <summary>Kayıtlı oturum varsa sessizce yenilemeyi dener; başarılıysa doğrudan açar.</summary>
    public async Task OtomatikGirisDeneAsync()
    {
        var kay = OturumDeposu.Oku();
        if (kay is null) return;

        Mesgul = true;
        Bilgi = "Oturum açılıyor...";
        // The refresh error text is ignored, and any null response is treated as an expired
        // session.
        var (yanit, _) = await _api.YenileAsync(kay.KurumKodu, kay.RefreshToken);
        Mesgul = false;
        Bilgi = null;

        if (yanit is not null)
            _girisBasarili(yanit, true);
        else
        {
            // Clearing the store stops the next start from repeating the failed silent attempt.
            OturumDeposu.Temizle();
            Hata = "Kayıtlı oturumun süresi dolmuş; lütfen tekrar giriş yapın.";
        }
    }

    [RelayCommand]
    private async Task GirisAsync()
    {
        Hata = null;
        // Whitespace-only input counts as empty. Code and e-mail are trimmed before sending, but
        // the password is sent exactly as typed.
        if (string.IsNullOrWhiteSpace(KurumKodu) || string.IsNullOrWhiteSpace(Eposta) || string.IsNullOrWhiteSpace(Sifre))
        {
            Hata = "Kurum kodu, e-posta ve şifre gereklidir.";
            return;
        }

        Mesgul = true;
        try
        {
            var (yanit, hata) = await _api.GirisAsync(KurumKodu.Trim(), Eposta.Trim(), Sifre);
            if (yanit is not null)
                _girisBasarili(yanit, BeniHatirla);
            else
                Hata = hata;
        }
        catch (Exception)
        {
            // Any exception from the call, not only a network failure, is shown with this message.
            Hata = "Sunucuya ulaşılamadı. Bağlantınızı kontrol edin.";
        }
        finally
        {
            // Runs after success, a server error or an exception, so the busy flag is always reset
            // here.
            Mesgul = false;
        }
    }
}
