using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Runtime.CompilerServices;

namespace ObsaRel.Desktop.ViewModels.Rapor
{
    // XAML ile bağlı anlık veri parçaları

    // 📌 Dikkat Listesi (İsim, Nedeni ve Tıklama Anahtarı içeriyor)
    public record BekleyenGoster(
        string Tur,
        string Baslik,
        string Detay,
        string Renk,
        string Ikon,
        string Anahtar,    // Tıklanınca hangi sekmeye atlayacağını bilmemiz için
        bool Okundu        // Okundu bilgisi
    );

    // ⚡ Hızlı İşlemler
    public record HizliIslem(string Baslik, string Ikon, string MenuOnEki);

    // 📊 Kitle Akışı (Dikey Grafik Çubukları)
    public record HuniCizgi(string Baslik, int Sayi, double Toplam, string Renk);

}
