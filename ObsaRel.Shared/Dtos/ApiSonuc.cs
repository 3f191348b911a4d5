namespace ObsaRel.Shared.Dtos;

/// <summary>Bir API çağrısının sonucu: başarılıysa Veri, değilse kullanıcıya gösterilecek Hata.</summary>
public class ApiSonuc<T>
{
    public bool Ok { get; init; }
    public T? Veri { get; init; }
    public string? Hata { get; init; }

    public static ApiSonuc<T> Basarili(T veri) => new() { Ok = true, Veri = veri };
    public static ApiSonuc<T> Basarisiz(string hata) => new() { Ok = false, Hata = hata };
}
