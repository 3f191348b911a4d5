// Deneme sunucusu (stand-in): eski sistemden toplu aktarım — öğrenciler (kayıt, tahsilat, taksit planı) ve başvurular.
using System.Globalization;
using System.Text;
using Microsoft.AspNetCore.SignalR;
using ObsaRel.Shared.Aktarim;

namespace ObsaRel.Api;

public class AktarimUcNoktalari : IUcNoktaGrubu
{
    private static readonly CultureInfo Tr = new("tr-TR");

    private static readonly string[] OgrenciSutunlari =
        ["AdSoyad", "Telefon", "TcNo", "Eposta", "EgitimAdi", "AnlasilanUcret", "OdenenTutar", "KalanTaksit", "IlkVade"];
    private static readonly string[] BasvuruSutunlari = ["Telefon", "Ad", "Kaynak"];

    public void Esle(WebApplication app)
    {
        // uygula=false önizlemedir: satırlar aynı kurallarla sınıflanır, hiçbir şey yazılmaz.
        var g = app.MapGroup("/api/aktarim").Izin("Aktarim");

        g.MapPost("/ogrenciler", async (bool? uygula, HttpContext ctx, Depo depo) =>
        {
            var (satirlar, hata) = await CsvOkuAsync(ctx.Request, OgrenciSutunlari);
            if (hata is not null) return Yanit.Hata(400, hata);
            var o = ctx.Oturum();
            var sonuclar = new List<AktarimSatirSonucu>();
            var dosyada = new HashSet<string>();
            lock (depo.Kilit)
                foreach (var (no, h) in satirlar!)
                {
                    var adSoyad = h["AdSoyad"];
                    var tc = h["TcNo"];
                    var egitim = depo.Egitimler.FirstOrDefault(e => e.KurumId == o.KurumId && e.Ad == h["EgitimAdi"]);
                    var odenen = h["OdenenTutar"] == "" ? 0 : Tutar(h["OdenenTutar"]);
                    var ucret = Tutar(h["AnlasilanUcret"]);
                    int? taksit = h["KalanTaksit"] == "" ? 0 : int.TryParse(h["KalanTaksit"], out var t) && t >= 0 ? t : null;
                    DateTime? vade = DateTime.TryParseExact(h["IlkVade"], "dd.MM.yyyy", Tr, DateTimeStyles.None, out var v) ? v : null;
                    var kalan = (ucret ?? 0) - (odenen ?? 0);
                    string? neden =
                        adSoyad == "" ? "Ad soyad gereklidir." :
                        tc != "" && (tc.Length != 11 || !tc.All(char.IsDigit)) ? "TC kimlik numarası 11 haneli olmalıdır." :
                        egitim is null ? "Eğitim bulunamadı: " + h["EgitimAdi"] :
                        ucret is not > 0 ? "Anlaşılan ücret geçerli bir tutar olmalıdır." :
                        odenen is null || odenen < 0 || odenen > ucret ? "Ödenen tutar 0 ile anlaşılan ücret arasında olmalıdır." :
                        taksit is null ? "Kalan taksit sayısı geçerli bir sayı olmalıdır." :
                        kalan > 0 && taksit == 0 ? "Kalan borç için taksit sayısı girin." :
                        kalan > 0 && vade is null ? "Kalan borç için ilk vade gg.aa.yyyy biçiminde olmalıdır." : null;
                    if (neden is not null) { sonuclar.Add(new(no, AktarimSatirDurumu.Hata, neden)); continue; }

                    // Aynı kişi (TC, yoksa telefon) aynı eğitime bir kez kaydolur; öteki eğitimleri aynı karta eklenir.
                    var kimlik = Kimlik(tc, h["Telefon"]);
                    var ogrenci = kimlik == "" ? null : depo.Ogrenciler.FirstOrDefault(x =>
                        x.KurumId == o.KurumId && !x.Arsivde && Kimlik(x.TcNo, x.Telefon) == kimlik);
                    if ((ogrenci is not null && depo.Kayitlar.Any(k => k.OgrenciId == ogrenci.Id && k.EgitimId == egitim!.Id && !k.IptalEdildi))
                        || (kimlik != "" && !dosyada.Add(kimlik + "|" + egitim!.Id)))
                    {
                        sonuclar.Add(new(no, AktarimSatirDurumu.Atlandi, $"{adSoyad} bu eğitime zaten kayıtlı."));
                        continue;
                    }
                    var ozet = $"{adSoyad} · {egitim!.Ad} · {ucret!.Value.ToString("N2", Tr)} ₺" + (kalan > 0 ? $" · {taksit} taksit" : "");
                    if (uygula == true)
                    {
                        ogrenci ??= new Ogrenci
                        {
                            AdSoyad = adSoyad, Telefon = h["Telefon"], TcNo = tc == "" ? null : tc,
                            Eposta = h["Eposta"] == "" ? null : h["Eposta"]
                        };
                        depo.KayitAc(o.KurumId, ogrenci, egitim.Id, egitim.Ad, egitim.SureAy, ucret!.Value, odenen!.Value,
                            taksit!.Value, vade ?? DateTime.Today, o);
                        if (kalan > 0) depo.Denetle(o, "Taksit", "Ekle", $"{adSoyad} · {egitim.Ad} · {taksit} taksit");
                    }
                    sonuclar.Add(new(no, uygula == true ? AktarimSatirDurumu.Eklendi : AktarimSatirDurumu.Eklenecek, ozet));
                }
            return Ozet(sonuclar);
        });

        g.MapPost("/basvurular", async (bool? uygula, HttpContext ctx, Depo depo, IHubContext<BildirimHub> hub) =>
        {
            var (satirlar, hata) = await CsvOkuAsync(ctx.Request, BasvuruSutunlari);
            if (hata is not null) return Yanit.Hata(400, hata);
            var o = ctx.Oturum();
            var sonuclar = new List<AktarimSatirSonucu>();
            var eklenen = new List<Basvuru>();
            var dosyada = new HashSet<string>();
            lock (depo.Kilit)
                foreach (var (no, h) in satirlar!)
                {
                    var anahtar = Depo.TelefonAnahtari(h["Telefon"]);
                    if (anahtar == "") { sonuclar.Add(new(no, AktarimSatirDurumu.Hata, "Telefon gereklidir.")); continue; }
                    if (depo.Basvurular.Any(b => b.KurumId == o.KurumId && Depo.TelefonAnahtari(b.Telefon) == anahtar) || !dosyada.Add(anahtar))
                    {
                        sonuclar.Add(new(no, AktarimSatirDurumu.Atlandi, $"{h["Telefon"]} zaten havuzda."));
                        continue;
                    }
                    var kaynak = h["Kaynak"];
                    var yeniKaynak = kaynak != "" && !depo.ListeOgeleri.Any(l => l.KurumId == o.KurumId && l.Liste == "Kaynak" && l.Deger == kaynak);
                    if (uygula == true)
                    {
                        if (yeniKaynak)
                            depo.ListeOgeleri.Add(new ListeOgesi
                            {
                                KurumId = o.KurumId, Liste = "Kaynak", Deger = kaynak,
                                Sira = depo.ListeOgeleri.Count(l => l.KurumId == o.KurumId && l.Liste == "Kaynak") + 1
                            });
                        eklenen.Add(depo.BasvuruEkle(o, h["Telefon"], h["Ad"], kaynak, null));
                    }
                    sonuclar.Add(new(no, uygula == true ? AktarimSatirDurumu.Eklendi : AktarimSatirDurumu.Eklenecek,
                        $"{(h["Ad"] == "" ? h["Telefon"] : h["Ad"])}" + (yeniKaynak ? $" · yeni kaynak: {kaynak}" : "")));
                }
            foreach (var b in eklenen)
                await hub.Clients.Group(BildirimHub.KurumGrubu(o.KurumId)).SendAsync("YeniBasvuru", b.Dto());
            return Ozet(sonuclar);
        });
    }

    private static string Kimlik(string? tcNo, string telefon) => tcNo is { Length: > 0 } ? tcNo : Depo.TelefonAnahtari(telefon);

    private static IResult Ozet(List<AktarimSatirSonucu> s) => Results.Json(new AktarimOzeti(s.Count,
        s.Count(x => x.Durum is AktarimSatirDurumu.Eklenecek or AktarimSatirDurumu.Eklendi),
        s.Count(x => x.Durum == AktarimSatirDurumu.Atlandi), s.Count(x => x.Durum == AktarimSatirDurumu.Hata), s));

    /// <summary>"12.500" ve "2.500,50" gibi Türkçe tutarlar; okunamazsa null.</summary>
    private static decimal? Tutar(string metin) =>
        decimal.TryParse(metin, NumberStyles.Number, Tr, out var d) ? d : null;

    /// <summary>
    /// "dosya" parçasındaki noktalı virgüllü UTF-8 CSV: başlık satırı sütunları adlandırır (büyük/küçük harf
    /// fark etmez), boş satırlar atlanır. Her veri satırı dosyadaki satır numarasıyla döner.
    /// </summary>
    private static async Task<(List<(int No, Dictionary<string, string> Hucreler)>?, string?)> CsvOkuAsync(HttpRequest istek, string[] sutunlar)
    {
        if (!istek.HasFormContentType) return (null, "CSV dosyası gönderilmedi.");
        var dosya = (await istek.ReadFormAsync()).Files["dosya"];
        if (dosya is null) return (null, "CSV dosyası gönderilmedi.");
        using var okuyucu = new StreamReader(dosya.OpenReadStream(), new UTF8Encoding(false), true);
        var satirlar = Satirlar(await okuyucu.ReadToEndAsync()).Where(s => s.Hucreler.Any(h => h != "")).ToList();
        if (satirlar.Count == 0) return (null, "Dosya boş.");
        var baslik = satirlar[0].Hucreler;
        var eksik = sutunlar.Where(s => !baslik.Contains(s, StringComparer.OrdinalIgnoreCase)).ToList();
        if (eksik.Count > 0) return (null, "Dosya şablona uymuyor; eksik sütun: " + string.Join(", ", eksik) + ".");
        var sira = sutunlar.ToDictionary(s => s, s => baslik.FindIndex(b => string.Equals(b, s, StringComparison.OrdinalIgnoreCase)));
        return (satirlar.Skip(1).Select(s => (s.No, sutunlar.ToDictionary(c => c, c => sira[c] < s.Hucreler.Count ? s.Hucreler[sira[c]] : ""))).ToList(), null);
    }

    /// <summary>Tırnaklı hücreler (içinde ';', '"' ya da satır sonu) CsvServisi'nin yazdığı gibi okunur.</summary>
    private static IEnumerable<(int No, List<string> Hucreler)> Satirlar(string metin)
    {
        var hucreler = new List<string>();
        var hucre = new StringBuilder();
        int satir = 1, baslangic = 1;
        var tirnak = false;
        for (var i = 0; i < metin.Length; i++)
        {
            var c = metin[i];
            if (tirnak)
            {
                if (c == '"' && i + 1 < metin.Length && metin[i + 1] == '"') { hucre.Append('"'); i++; }
                else if (c == '"') tirnak = false;
                else { if (c == '\n') satir++; hucre.Append(c); }
            }
            else if (c == '"') tirnak = true;
            else if (c == ';') { hucreler.Add(hucre.ToString().Trim()); hucre.Clear(); }
            else if (c == '\n')
            {
                hucreler.Add(hucre.ToString().Trim()); hucre.Clear();
                yield return (baslangic, hucreler);
                hucreler = [];
                baslangic = ++satir;
            }
            else if (c != '\r') hucre.Append(c);
        }
        hucreler.Add(hucre.ToString().Trim());
        yield return (baslangic, hucreler);
    }
}
