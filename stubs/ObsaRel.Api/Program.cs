// Kurum sunucusunun yerine geçen deneme sunucusu (stand-in): http://127.0.0.1:5080
ObsaRel.Api.Sunucu.Olustur(args).Run();
