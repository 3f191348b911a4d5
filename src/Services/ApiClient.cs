/*
 * Wraps one shared HttpClient for JSON calls to the server and holds the session state: the login
 * response, the institution code, the refresh token and the bearer header. Login and refresh store
 * that state through OturumuAyarla. The generic verbs, upload and download send their request
 * through GonderAsync, which after a 401 refreshes the session once under a semaphore and then
 * replays the request. Failures come back as error text in a tuple or an ApiSonuc rather than as
 * exceptions. CikisYap clears the state, and after that a 401 is no longer retried.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using ObsaRel.Shared.Dtos;

namespace ObsaRel.Desktop.Services;

/// <summary>Sunucu API'sine bağlanan HTTP istemcisi.</summary>
public class ApiClient
{
    public const string VarsayilanSunucu = "https://api.kurum-sunucu.example";
    /// <summary>
    /// Authorization is set on DefaultRequestHeaders, so the bearer token stored here goes out with
    /// every later request made through this instance.
    /// </summary>
    private readonly HttpClient _http;
    private string? _kurumKodu;
    /// <summary>
    /// A null value here turns off the silent retry in GonderAsync, so calls made before login or
    /// after CikisYap simply return their 401.
    /// </summary>
    private string? _refreshToken;
    /// <summary>
    /// With an initial and maximum count of 1, only one refresh can run at a time.
    /// </summary>
    private readonly SemaphoreSlim _yenilemeKilidi = new(1, 1);

    public ApiClient()
    {
        // OBSAREL_API overrides the server only when the variable exists; an empty value reaches
        // new Uri and throws here, so the client is never built.
        var adres = Environment.GetEnvironmentVariable("OBSAREL_API") ?? VarsayilanSunucu;
        // BaseAddress plus root-relative paths like "/api/auth/login" resolve against the host
        // root, so any path in OBSAREL_API is dropped.
        _http = new HttpClient { BaseAddress = new Uri(adres), Timeout = TimeSpan.FromSeconds(15) };
    }

    public GirisYanit? Oturum { get; private set; }
    public string SunucuAdresi => _http.BaseAddress!.ToString().TrimEnd('/');

    /// <summary>Oturum başarıyla yenilendiğinde tetiklenir; başlığı/kayıtlı oturumu güncel tutar.</summary>
    public event Action<GirisYanit>? OturumYenilendi;

    public async Task<(GirisYanit? Yanit, string? Hata)> GirisAsync(string kurumKodu, string eposta, string sifre)
    {
        try
        {
            var cevap = await _http.PostAsJsonAsync("/api/auth/login", new GirisIstek(kurumKodu, eposta, sifre));
            if (!cevap.IsSuccessStatusCode)
            {
                // HataMesaji prefers the server's own error text and falls back to a message
                // chosen by status code.
                var hata = await HataMesaji(cevap);
                return (null, hata);
            }
            var yanit = await cevap.Content.ReadFromJsonAsync<GirisYanit>();
            if (yanit is null) return (null, "Beklenmeyen yanıt.");
            OturumuAyarla(yanit);
            return (yanit, null);
        }
        catch (Exception)
        {
            // Any exception ends here, including malformed JSON from ReadFromJsonAsync, so both
            // cases give the same message.
            return (null, "Sunucuya ulaşılamadı. Bağlantınızı kontrol edin.");
        }
    }

    /// <summary>Refresh belirteciyle oturumu tazeler; kayıtlı belirtecin süresi dolunca yeniden giriş gerekmesin diye.</summary>
    public async Task<(GirisYanit? Yanit, string? Hata)> YenileAsync(string kurumKodu, string refreshToken)
    {
        try
        {
            var cevap = await _http.PostAsJsonAsync("/api/auth/refresh", new YenilemeIstek(kurumKodu, refreshToken));
            if (!cevap.IsSuccessStatusCode)
            {
                var hata = await HataMesaji(cevap);
                return (null, hata);
            }
            var yanit = await cevap.Content.ReadFromJsonAsync<GirisYanit>();
            if (yanit is null) return (null, "Beklenmeyen yanıt.");
            OturumuAyarla(yanit);
            // The event is raised only after OturumuAyarla has stored the new tokens, so handlers
            // read the refreshed Oturum. It also fires on the silent refresh path.
            OturumYenilendi?.Invoke(yanit);
            return (yanit, null);
        }
        catch (Exception)
        {
            return (null, "Sunucuya ulaşılamadı.");
        }
    }

    public void CikisYap()
    {
        Oturum = null;
        _kurumKodu = null;
        _refreshToken = null;
        _http.DefaultRequestHeaders.Authorization = null;
    }

    private void OturumuAyarla(GirisYanit yanit)
    {
        Oturum = yanit;
        _kurumKodu = yanit.KurumKodu;
        _refreshToken = yanit.RefreshToken;
        _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", yanit.AccessToken);
    }

    public async Task<ApiSonuc<T>> GetAsync<T>(string url)
    {
        try
        {
            // A factory is passed instead of a started task so that GonderAsync can build and send
            // the request a second time after a refresh.
            var cevap = await GonderAsync(() => _http.GetAsync(url));
            return await SonucOku<T>(cevap);
        }
        catch (Exception) { return ApiSonuc<T>.Basarisiz("Sunucuya ulaşılamadı."); }
    }

    public async Task<ApiSonuc<T>> PostAsync<T>(string url, object? govde)
    {
        try
        {
            var cevap = await GonderAsync(() => _http.PostAsJsonAsync(url, govde));
            return await SonucOku<T>(cevap);
        }
        catch (Exception) { return ApiSonuc<T>.Basarisiz("Sunucuya ulaşılamadı."); }
    }

    public async Task<ApiSonuc<T>> PutAsync<T>(string url, object? govde)
    {
        try
        {
            var cevap = await GonderAsync(() => _http.PutAsJsonAsync(url, govde));
            return await SonucOku<T>(cevap);
        }
        catch (Exception) { return ApiSonuc<T>.Basarisiz("Sunucuya ulaşılamadı."); }
    }

    public async Task<ApiSonuc<bool>> DeleteAsync(string url)
    {
        try
        {
            var cevap = await GonderAsync(() => _http.DeleteAsync(url));
            // The response body is not read on success, so an empty 204 succeeds.
            if (cevap.IsSuccessStatusCode) return ApiSonuc<bool>.Basarili(true);
            var hata = await HataMesaji(cevap);
            return ApiSonuc<bool>.Basarisiz(hata);
        }
        catch (Exception) { return ApiSonuc<bool>.Basarisiz("Sunucuya ulaşılamadı."); }
    }

    /// <summary>Dosyayı çok parçalı (multipart) olarak sunucuya gönderir; ayrıca yollanan alanlar (ör. hedef bilgisi) eşlik eder.</summary>
    public async Task<ApiSonuc<T>> UploadAsync<T>(string url, string dosyaYolu, IReadOnlyDictionary<string, string> alanlar)
    {
        try
        {
            // The factory builds fresh multipart content on every call, so the retry after a 401
            // reopens the file instead of resending a consumed stream; each content closes its file
            // once sent.
            var cevap = await GonderAsync(async () =>
            {
                using var icerik = new MultipartFormDataContent();
                icerik.Add(new StreamContent(File.OpenRead(dosyaYolu)), "dosya", Path.GetFileName(dosyaYolu));
                foreach (var (ad, deger) in alanlar) icerik.Add(new StringContent(deger), ad);
                return await _http.PostAsync(url, icerik);
            });
            return await SonucOku<T>(cevap);
        }
        catch (Exception) { return ApiSonuc<T>.Basarisiz("Dosya yüklenemedi."); }
    }

    /// <summary>Bir dosyayı tam hâliyle indirir; ör. PDF makbuzunu diske kaydetmek için.</summary>
    public async Task<ApiSonuc<byte[]>> DownloadAsync(string url)
    {
        try
        {
            var cevap = await GonderAsync(() => _http.GetAsync(url));
            if (!cevap.IsSuccessStatusCode)
            {
                var hata = await HataMesaji(cevap);
                return ApiSonuc<byte[]>.Basarisiz(hata);
            }
            // The whole body is buffered in memory before it is returned.
            return ApiSonuc<byte[]>.Basarili(await cevap.Content.ReadAsByteArrayAsync());
        }
        catch (Exception) { return ApiSonuc<byte[]>.Basarisiz("Dosya indirilemedi."); }
    }

    /// <summary>Erişim belirteci süresi dolmuşsa (401) oturumu görünmez biçimde yeniler ve isteği bir kez daha dener; paylaşılan kilit (semaphore) ile eşzamanlı yenilemeler birleşir.</summary>
    private async Task<HttpResponseMessage> GonderAsync(Func<Task<HttpResponseMessage>> istekFabrikasi)
    {
        var cevap = await istekFabrikasi();
        // Example: a 401 with a stored refresh token goes on to a refresh. A 401 with no token, or
        // a 200 or 404, is returned unchanged.
        if (cevap.StatusCode != System.Net.HttpStatusCode.Unauthorized || _refreshToken is null) return cevap;
        if (!await SessizYenileAsync()) return cevap;
        // The replay happens at most once. If it also returns 401, that response goes to the
        // caller and HataMesaji maps it.
        return await istekFabrikasi();
    }

    private async Task<bool> SessizYenileAsync()
    {
        await _yenilemeKilidi.WaitAsync();
        try
        {
            // Both fields are read after the lock is taken, so a caller that was waiting uses the
            // token stored by the refresh before it.
            if (_kurumKodu is null || _refreshToken is null) return false;
            var (yanit, _) = await YenileAsync(_kurumKodu, _refreshToken);
            return yanit is not null;
        }
        finally
        {
            _yenilemeKilidi.Release();
        }
    }

    private static async Task<ApiSonuc<T>> SonucOku<T>(HttpResponseMessage cevap)
    {
        if (!cevap.IsSuccessStatusCode) return ApiSonuc<T>.Basarisiz(await HataMesaji(cevap));
        // For bool the body is never deserialized, so an empty 204 body cannot fail parsing.
        if (typeof(T) == typeof(bool)) return ApiSonuc<T>.Basarili((T)(object)true); // 204 durumu
        var veri = await cevap.Content.ReadFromJsonAsync<T>();
        // A body that deserializes to null, such as the JSON literal null, counts as a failure.
        return veri is null ? ApiSonuc<T>.Basarisiz("Beklenmeyen yanıt.") : ApiSonuc<T>.Basarili(veri);
    }

    private static async Task<string> HataMesaji(HttpResponseMessage cevap)
    {
        try
        {
            var hata = await cevap.Content.ReadFromJsonAsync<HataYaniti>();
            // Blank or whitespace-only server text is ignored, so the status code message is used
            // instead.
            if (!string.IsNullOrWhiteSpace(hata?.Hata)) return hata.Hata;
        }
        catch { /* ayrıştırılamadı, genel mesaja düş */ }
        // Example: a 500 with a non-JSON body fails parsing, then falls through to "İşlem
        // başarısız oldu. (500)".
        return (int)cevap.StatusCode switch
        {
            401 => "Oturum süresi doldu; yeniden giriş yapın.",
            403 => "Bu işlem için yetkiniz yok.",
            404 => "Kayıt bulunamadı.",
            _ => $"İşlem başarısız oldu. ({(int)cevap.StatusCode})"
        };
    }

    /// <summary>
    /// Matches an error body shaped as a JSON object with a Hata field.
    /// </summary>
    private record HataYaniti(string Hata);
}
