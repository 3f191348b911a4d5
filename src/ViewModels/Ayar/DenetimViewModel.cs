/*
 * Loads two lists from the API into collections the view binds to: audit events, filtered by
 * entity type, and webhook log entries, optionally limited to failed ones. The constructor starts
 * both loads without awaiting them. Changing SecilenVarlik or SadeceHatali re-runs the matching
 * load through the generated change hooks. Retrying a failed webhook posts to the server and
 * reloads the webhook list only on success, and each list reports its errors or counts in its own
 * status text.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaRel.Desktop.Services;
using ObsaRel.Shared.Dtos;

namespace ObsaRel.Desktop.ViewModels.Ayar;

public partial class DenetimViewModel : ObservableObject
{
    private readonly ApiClient _api;
    public ObservableCollection<DenetimSatiri> Liste { get; } = new();
    public ObservableCollection<WebhookGunlukSatiri> Webhooklar { get; } = new();

    public static IReadOnlyList<string> VarlikFiltreleri { get; } =
        new[] { "Tümü", "Basvuru", "AramaKaydi", "Ogrenci", "Kayit", "Taksit", "Odeme", "Kullanici", "Rol", "RolIzin", "Egitim", "EgitimFiyat", "Kurum", "Sube", "Personel", "MaasKaydi", "PersonelBelge", "IzinKaydi", "Zimmet", "Hedef" };

    [ObservableProperty]
    private string _secilenVarlik = "Tümü";

    [ObservableProperty]
    private string? _durum;

    [ObservableProperty]
    private bool _mesgul;

    [ObservableProperty]
    private bool _sadeceHatali;

    [ObservableProperty]
    private WebhookGunlukSatiri? _secilenWebhook;

    [ObservableProperty]
    private string? _webhookDurum;

    public DenetimViewModel(ApiClient api)
    {
        _api = api;
        // The tasks are discarded, so the constructor returns before either list is filled.
        _ = YenileAsync();
        _ = WebhookYenileAsync();
    }

    [RelayCommand]
    private async Task WebhookYenileAsync()
    {
        var yol = "/api/webhooks/gunluk?limit=300";
        if (SadeceHatali) yol += "&sadeceHatali=true";
        var sonuc = await _api.GetAsync<List<WebhookGunlukSatiri>>(yol);
        // On failure the previous entries stay in the collection, and only the status text
        // changes.
        if (!sonuc.Ok) { WebhookDurum = sonuc.Hata; return; }
        Webhooklar.Clear();
        foreach (var s in sonuc.Veri!) Webhooklar.Add(s);
        // For example, 12 entries with 3 unsuccessful produce a status saying 12 requests are
        // listed and 3 failed.
        var hatali = Webhooklar.Count(w => !w.Basarili);
        WebhookDurum = Webhooklar.Count == 0 ? "Kayıt yok." : $"{Webhooklar.Count} istek listeleniyor — {hatali} tanesi işlenemedi.";
    }

    [RelayCommand]
    private async Task YenidenIsleAsync()
    {
        if (SecilenWebhook is null) { WebhookDurum = "Önce listeden bir kayıt seçin."; return; }
        // Entries that already succeeded are refused locally, without calling the API.
        if (SecilenWebhook.Basarili) { WebhookDurum = "Bu istek zaten başarıyla işlenmiş."; return; }
        Mesgul = true;
        var sonuc = await _api.PostAsync<object>($"/api/webhooks/gunluk/{SecilenWebhook.Id}/yeniden-isle", new { });
        Mesgul = false;
        // Reloads only on success, so a failed attempt leaves the list and error message in place;
        // the message is set after the reload, which would otherwise overwrite it with the count.
        if (sonuc.Ok) await WebhookYenileAsync();
        WebhookDurum = sonuc.Ok ? "İstek işlendi; başvuru havuzuna eklendi." : sonuc.Hata;
    }

    [RelayCommand]
    private async Task YenileAsync()
    {
        Mesgul = true;
        var yol = "/api/denetim?limit=300";
        // The "Tümü" value means no filter, and any other entity name is escaped into the query
        // string.
        if (SecilenVarlik != "Tümü") yol += "&varlik=" + Uri.EscapeDataString(SecilenVarlik);
        var sonuc = await _api.GetAsync<List<DenetimSatiri>>(yol);
        // The busy flag is cleared before the result check, so it also resets when the request
        // fails.
        Mesgul = false;
        if (!sonuc.Ok) { Durum = sonuc.Hata; return; }
        Liste.Clear();
        foreach (var s in sonuc.Veri!) Liste.Add(s);
        Durum = Liste.Count == 0 ? "Kayıt bulunamadı." : $"{Liste.Count} olay listeleniyor (en yeni üstte).";
    }

    /// <summary>
    /// Each change starts a new reload that is not awaited.
    /// </summary>
    partial void OnSecilenVarlikChanged(string value) => _ = YenileAsync();
    partial void OnSadeceHataliChanged(bool value) => _ = WebhookYenileAsync();
}
