/*
 * Starts the real API in process for each test and points the desktop client at it. BaslatAsync
 * lets the server pick a free loopback port and reads the bound address back. It publishes that
 * address through the process-wide OBSAREL_API variable, which is why tests run one at a time.
 * GirisAsync returns a logged-in client, Bekle polls for conditions that settle asynchronously,
 * and each test disposes its server.
 */
using Avalonia;
using Avalonia.Headless;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using ObsaRel.Api;
using ObsaRel.Desktop.Services;
using ObsaRel.Shared.Dtos;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(ObsaRel.Tests.TestUygulamasi))]
// Testler OBSAREL_API ortam değişkenini paylaşır: sırayla çalışırlar.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObsaRel.Tests;

public class TestUygulamasi
{
    /// <summary>
    /// The headless Avalonia test runner builds the desktop App through this method, without a real
    /// window system.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<ObsaRel.Desktop.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

/// <summary>Deneme sunucusunu süreç içinde bir loopback portunda başlatır ve ApiClient'ı ona yöneltir.</summary>
public sealed class DenemeSunucusu : IAsyncDisposable
{
    /// <summary>
    /// Login data of the seeded institution and administrator used by default.
    /// </summary>
    public const string Kurum = "MERKEZ";
    public const string Eposta = "yonetici@merkez.local";
    public const string Sifre = "Yonetici.2026";

    private readonly WebApplication _app;
    /// <summary>
    /// Resolves the running server's store, so tests can seed data and inspect results directly.
    /// </summary>
    public Depo Depo => _app.Services.GetRequiredService<Depo>();

    private DenemeSunucusu(WebApplication app) => _app = app;

    public static async Task<DenemeSunucusu> BaslatAsync(params string[] ayarlar)
    {
        // The extra arguments come after the default, so a caller's own --urls overrides the
        // port-0 address.
        var app = Sunucu.Olustur(["--urls=http://127.0.0.1:0", .. ayarlar]);
        await app.StartAsync();
        // The real address, including the chosen port, is known only after StartAsync.
        var adres = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        Environment.SetEnvironmentVariable("OBSAREL_API", adres);
        return new DenemeSunucusu(app);
    }

    /// <summary>Verilen kullanıcıyla (varsayılan: tohum yöneticisi) oturum açmış bir istemci.</summary>
    public static async Task<(ApiClient Api, GirisYanit Oturum)> GirisAsync(
        string kurum = Kurum, string eposta = Eposta, string sifre = Sifre)
    {
        var api = new ApiClient();
        var (yanit, hata) = await api.GirisAsync(kurum, eposta, sifre);
        // A failed login fails the test with the client's error message.
        Assert.True(yanit is not null, hata);
        return (api, yanit!);
    }

    /// <summary>Beklenmeyen yüklemeler ve canlı olaylar için koşul en çok 15 sn beklenir.</summary>
    public static async Task Bekle(Func<bool> kosul)
    {
        // Checks up to 300 times, 50 ms apart, which is about 15 seconds, and stops as soon as the
        // condition holds. The final assert evaluates it once more.
        for (var i = 0; i < 300 && !kosul(); i++) await Task.Delay(50);
        Assert.True(kosul());
    }

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();
}
