/*
 * Keeps a chat screen's contact list and the open conversation in step with the API and with live
 * notifications. Picking a contact loads its messages, sending posts a message and appends it, and
 * pushed events are moved onto the UI thread before they touch the collections. Most changes end
 * by refetching the contact list. The open conversation is tracked by id in _acikSohbetId, not by
 * the selected object, because list refreshes replace the contact records.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaRel.Desktop.Services;
using ObsaRel.Shared.Mesajlasma;

namespace ObsaRel.Desktop.ViewModels.Mesaj;

public partial class MesajlarViewModel : ObservableObject
{
    private readonly ApiClient _api;
    private readonly BildirimServisi _bildirim;
    private readonly Guid _benimId;
    /// <summary>
    /// Id of the contact whose messages are shown, or null; it can stay set while SecilenKisi is
    /// null, for example when the search filter hides that contact.
    /// </summary>
    private Guid? _acikSohbetId;
    /// <summary>
    /// While true, OnSecilenKisiChanged ignores selection changes, so rebuilding Kisiler or
    /// restoring the selection does not reload the conversation.
    /// </summary>
    private bool _listeYenileniyor;

    public ObservableCollection<SohbetKisiDto> Kisiler { get; } = new();
    public ObservableCollection<MesajDto> Mesajlar { get; } = new();

    [ObservableProperty] private SohbetKisiDto? _secilenKisi;
    [ObservableProperty] private string _yeniMesaj = "";
    [ObservableProperty] private string _arama = "";
    [ObservableProperty] private string? _durum;
    [ObservableProperty] private bool _mesgul;
    [ObservableProperty] private bool _sohbetAcik;

    public MesajlarViewModel(ApiClient api, BildirimServisi bildirim, Guid benimId)
    {
        _api = api;
        _bildirim = bildirim;
        _benimId = benimId;

        _bildirim.YeniMesaj += dto =>
            Dispatcher.UIThread.Post(() => MesajGeldi(dto));
        _bildirim.CevrimiciDegisti += (id, _, cevrimici) =>
            Dispatcher.UIThread.Post(() => CevrimiciGuncelle(id, cevrimici));
        _bildirim.MesajlarOkundu += (okuyan, idler) =>
            Dispatcher.UIThread.Post(() => OkunduGuncelle(okuyan, idler));

        // Fire-and-forget: failures only surface through Durum.
        _ = KisileriYukleAsync();
    }

    [RelayCommand]
    private Task KisileriYukleAsync() => KisileriYenileAsync();

    private async Task KisileriYenileAsync()
    {
        var sonuc = await _api.GetAsync<List<SohbetKisiDto>>("/api/mesajlar/kisiler");
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }

        var liste = sonuc.Veri!.AsEnumerable();
        // The search is trimmed and matched case-insensitively anywhere in AdSoyad, so "  ali "
        // matches "Vali Ali".
        if (!string.IsNullOrWhiteSpace(Arama))
            liste = liste.Where(k => k.AdSoyad.Contains(Arama.Trim(), StringComparison.OrdinalIgnoreCase));

        _listeYenileniyor = true;
        try
        {
            Kisiler.Clear();
            foreach (var k in liste) Kisiler.Add(k);
            // The selection is restored by id because the refetched records are new objects; if
            // the contact was filtered out, SecilenKisi becomes null.
            if (_acikSohbetId is { } acik)
                SecilenKisi = Kisiler.FirstOrDefault(k => k.KullaniciId == acik);
        }
        finally
        {
            _listeYenileniyor = false;
        }
    }

    private async Task SohbetYukleAsync(Guid? kisiId)
    {
        Mesajlar.Clear();
        if (kisiId is null) return;

        Mesgul = true;
        var sonuc = await _api.GetAsync<List<MesajDto>>($"/api/mesajlar/{kisiId}");
        Mesgul = false;

        // Kullanici bu arada baska sohbete gectiyse eskisini yazma.
        if (_acikSohbetId != kisiId) return;

        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }

        // Cleared again because messages pushed while the request was pending may already have
        // been appended.
        Mesajlar.Clear();
        foreach (var m in sonuc.Veri!) Mesajlar.Add(m);

        await KisileriYenileAsync();
    }

    [RelayCommand]
    private async Task GonderAsync()
    {
        // Sending needs an open conversation, and whitespace-only input is dropped silently.
        if (_acikSohbetId is not { } sohbetId)
        {
            Durum = "Önce bir kişi seçin.";
            return;
        }
        if (string.IsNullOrWhiteSpace(YeniMesaj)) return;

        // The box is emptied before the await and refilled with the trimmed text only if the post
        // fails.
        var metin = YeniMesaj.Trim(); YeniMesaj = "";
        var sonuc = await _api.PostAsync<MesajDto>("/api/mesajlar/", new MesajGonderIstek(sohbetId, metin));
        if (!sonuc.Ok) { Durum = sonuc.Hata; YeniMesaj = metin; return; }

        // Ekle skips the message if a push notification for the same id already added it.
        Ekle(sonuc.Veri! with { BenGonderdim = true });
        await KisileriYenileAsync();
    }

    private void MesajGeldi(MesajDto dto)
    {
        // Ignores messages that involve neither me as sender nor as receiver.
        if (dto.GonderenId != _benimId && dto.AliciId != _benimId) return;

        var digerTarafId = dto.GonderenId == _benimId ? dto.AliciId : dto.GonderenId;
        if (_acikSohbetId == digerTarafId)
        {
            Ekle(dto with { BenGonderdim = dto.GonderenId == _benimId });

            if (dto.AliciId == _benimId)
            {
                // The list is refetched only after the mark-read call, so the open conversation keeps no unread badge.
                _ = OkunduIsaretleAsync(digerTarafId);
                return;
            }
        }

        _ = KisileriYenileAsync();
    }

    private void OkunduGuncelle(Guid okuyan, IReadOnlyList<Guid> idler)
    {
        if (_acikSohbetId != okuyan) return;

        // Records are immutable, so each newly read message is replaced in place with a copy where
        // Okundu is true.
        var set = idler.ToHashSet();
        for (int i = 0; i < Mesajlar.Count; i++)
            if (!Mesajlar[i].Okundu && set.Contains(Mesajlar[i].Id))
                Mesajlar[i] = Mesajlar[i] with { Okundu = true };
    }

    private void Ekle(MesajDto dto)
    {
        // Deduplicates by Id with a linear scan.
        if (Mesajlar.Any(m => m.Id == dto.Id)) return;
        Mesajlar.Add(dto);
    }

    private async Task OkunduIsaretleAsync(Guid kisiId)
    {
        // The response is discarded; the request is made only for its effect, and then the contact
        // list is refetched.
        await _api.GetAsync<List<MesajDto>>($"/api/mesajlar/{kisiId}?limit=1");
        await KisileriYenileAsync();
    }

    private void CevrimiciGuncelle(Guid kullaniciId, bool cevrimici)
    {
        var kayit = Kisiler.FirstOrDefault(k => k.KullaniciId == kullaniciId);
        // Unknown contacts and unchanged statuses are ignored.
        if (kayit is null || kayit.Cevrimici == cevrimici) return;

        _listeYenileniyor = true;
        try
        {
            var indeks = Kisiler.IndexOf(kayit);
            Kisiler[indeks] = kayit with { Cevrimici = cevrimici };
            if (_acikSohbetId == kullaniciId)
                SecilenKisi = Kisiler[indeks];
        }
        finally
        {
            _listeYenileniyor = false;
        }
    }

    partial void OnSecilenKisiChanged(SohbetKisiDto? value)
    {
        if (_listeYenileniyor) return;
        // Returns when the same contact is chosen again or a refreshed copy of it is assigned, so
        // the open conversation is not reloaded.
        if (value?.KullaniciId == _acikSohbetId) return;

        _acikSohbetId = value?.KullaniciId;
        SohbetAcik = value is not null;
        // A null selection closes the conversation: SohbetYukleAsync empties Mesajlar and stops.
        _ = SohbetYukleAsync(_acikSohbetId);
    }

    partial void OnAramaChanged(string value)
    {
        // Each change to the search text refetches the whole list from the server.
        _ = KisileriYukleAsync();
    }
}
