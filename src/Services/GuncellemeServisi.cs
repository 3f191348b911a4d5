using Velopack;
using Velopack.Sources;

namespace ObsaRel.Desktop.Services;

/// <summary>Otomatik güncelleme: sunucudan en son sürüm kontrol edilir, indirilir; yeniden başlatılınca uygulanır.</summary>
public class GuncellemeServisi
{
    /// <summary>Canlı güncelleme adresi — istemci sürümü buradan kontrol eder.</summary>
    private const string VarsayilanGuncellemeAdresi = "https://guncelleme.kurum-sunucu.example";

    /// <summary>Ortam değişkeniyle ezilebilir; boş olarak ayarlanırsa (OBSAREL_UPDATE_URL="") otomatik güncelleme atlanır.</summary>
    private static string? GuncellemeAdresi =>
        Environment.GetEnvironmentVariable("OBSAREL_UPDATE_URL") ?? VarsayilanGuncellemeAdresi;

    private UpdateManager? _yonetici;

    /// <summary>Yeni sürüm indirildi ve uygulanmaya hazır olunca (ör. bildirim göstermek için) çağrılır.</summary>
    public event Action<string>? GuncellemeHazir;

    public async Task KontrolEtAsync()
    {
        try
        {
            var adres = GuncellemeAdresi;
            // An empty or whitespace address turns updates off completely.
            if (string.IsNullOrWhiteSpace(adres)) return;

            // A host containing github.com reads releases from that repository; any other address
            // is read as a plain static feed.
            _yonetici = adres.Contains("github.com", StringComparison.OrdinalIgnoreCase)
                ? new UpdateManager(new GithubSource(adres, null, false))
                : new UpdateManager(new SimpleWebSource(adres));

            // Runs that were not installed with Velopack, such as development builds, never check
            // or download.
            if (!_yonetici.IsInstalled) return; // yalnız Velopack ile kurulu sürümlerde güncelle (geliştirme çalıştırmasında dokunma)

            var yeni = await _yonetici.CheckForUpdatesAsync();
            if (yeni is null) return;

            await _yonetici.DownloadUpdatesAsync(yeni);
            // Raised only after the download completes, so applying right after the event has the
            // files it needs.
            GuncellemeHazir?.Invoke(yeni.TargetFullRelease.Version.ToString());
        }
        catch
        {
            // Güncelleme arka plan işidir; sunucuya ulaşılamasa dahi uygulama normal çalışmalı
        }
    }

    /// <summary>İndirilen sürümü kur ve uygulamayı yeniden başlat (ör. kullanıcı "şimdi güncelle" seçince).</summary>
    public void YenidenBaslatVeYukle()
    {
        try
        {
            // Does nothing if KontrolEtAsync never created a manager; passing null applies the
            // latest downloaded release.
            _yonetici?.ApplyUpdatesAndRestart((VelopackAsset?)null);
        }
        catch
        {
            // kurulum başarısız olursa sessizce geç; bir sonraki açılışta tekrar denenir
        }
    }
}
