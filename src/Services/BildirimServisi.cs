using ObsaRel.Shared.Crm;
using ObsaRel.Shared.Mesajlasma;
using Microsoft.AspNetCore.SignalR.Client;

namespace ObsaRel.Desktop.Services;

/// <summary>Canlı bildirim kanalı istemcisi (SignalR).</summary>
public class BildirimServisi
{
    public event Action<BasvuruDto>? YeniBasvuru;
    public event Action<BasvuruDto>? BasvuruGuncellendi;
    public event Action<Guid, string>? BasvuruAcildi;        // id, ad
    public event Action<Guid>? BasvuruKapandi;
    public event Action<MesajDto>? YeniMesaj;
    public event Action<Guid, string, bool>? CevrimiciDegisti; // id, ad, çevrimiçi mi
    public event Action<Guid, IReadOnlyList<Guid>>? MesajlarOkundu; // kimin okuduğu, okunan mesaj kimlikleri

    private HubConnection? _baglanti;

    public async Task BaslatAsync(string sunucuAdresi, Func<string?> tokenSaglayici)
    {
        // The previous connection is disposed first so handlers are never registered twice and
        // events are not raised twice.
        await DurdurAsync();
        _baglanti = new HubConnectionBuilder()
            .WithUrl(sunucuAdresi + "/hubs/bildirim", o => o.AccessTokenProvider = () => Task.FromResult(tokenSaglayici()))
            .WithAutomaticReconnect()
            .Build();
        _baglanti.On<BasvuruDto>("YeniBasvuru", dto => YeniBasvuru?.Invoke(dto));
        _baglanti.On<BasvuruDto>("BasvuruGuncellendi", dto => BasvuruGuncellendi?.Invoke(dto));
        // Ids arrive as strings; messages with an id that does not parse are dropped without
        // raising an event.
        _baglanti.On<string, string>("BasvuruAcik", (id, ad) => { if (Guid.TryParse(id, out var g)) BasvuruAcildi?.Invoke(g, ad); });
        _baglanti.On<string>("BasvuruKapandi", id => { if (Guid.TryParse(id, out var g)) BasvuruKapandi?.Invoke(g); });
        _baglanti.On<MesajDto>("YeniMesaj", dto => YeniMesaj?.Invoke(dto));
        _baglanti.On<string, string, bool>("CevrimiciDegisti", (id, ad, cevrimici) => { if (Guid.TryParse(id, out var g)) CevrimiciDegisti?.Invoke(g, ad, cevrimici); });
        // Unlike the others, this message binds Guid values directly, so the server must send them
        // in a form that deserializes as Guid.
        _baglanti.On<Guid, List<Guid>>("MesajlarOkundu", (okuyan, idler) => MesajlarOkundu?.Invoke(okuyan, idler));
        // Automatic reconnect covers only a connection that once started, so a failed first start
        // is tried again until it succeeds or the connection is stopped; meanwhile the invoke
        // methods below do nothing.
        var baglanti = _baglanti;
        while (_baglanti == baglanti)
        {
            try { await baglanti.StartAsync(); return; }
            catch { await Task.Delay(TimeSpan.FromSeconds(5)); } // çevrimdışı: arka planda yeniden dener
        }
    }

    /// <summary>
    /// When not connected the call is skipped silently and completes at once, so callers never wait
    /// on a dead connection.
    /// </summary>
    public Task BasvuruAcAsync(Guid id) =>
        _baglanti is { State: HubConnectionState.Connected }
            ? _baglanti.InvokeAsync("BasvuruAc", id)
            : Task.CompletedTask;

    public Task BasvuruKapatAsync(Guid id) =>
        _baglanti is { State: HubConnectionState.Connected }
            ? _baglanti.InvokeAsync("BasvuruKapat", id)
            : Task.CompletedTask;

    public async Task DurdurAsync()
    {
        if (_baglanti is null) return;
        await _baglanti.DisposeAsync();
        _baglanti = null;
    }
}
