// Deneme sunucusu (stand-in): canlı bildirim merkezi; bağlantı kurumunun grubuna katılır.
using Microsoft.AspNetCore.SignalR;

namespace ObsaRel.Api;

public partial class BildirimHub(Depo depo) : Hub
{
    private Oturum Oturum => (Oturum)Context.GetHttpContext()!.Items[nameof(Api.Oturum)]!;

    public static string KurumGrubu(Guid kurumId) => "kurum:" + kurumId;
    public static string KullaniciGrubu(Guid kullaniciId) => "kullanici:" + kullaniciId;

    public override async Task OnConnectedAsync()
    {
        Context.Items[nameof(Api.Oturum)] = Oturum;
        await Groups.AddToGroupAsync(Context.ConnectionId, KurumGrubu(Oturum.KurumId));
        await Groups.AddToGroupAsync(Context.ConnectionId, KullaniciGrubu(Oturum.KullaniciId));
        await CevrimiciBildirAsync();
        await base.OnConnectedAsync();
    }
}
