/*
 * Builds the application-pool screen entirely in code: the constructor sets Content to a tree that
 * nested builder methods assemble, each returning a control that its caller places in a grid row
 * or column. Almost every value and command reaches the controls through path-string Bindings on
 * the inherited DataContext; only the two status pick lists are read directly as static members of
 * BasvurularViewModel. The left column holds search, filters and the list whose selection is
 * two-way bound to Secilen, and that one property decides whether the right column shows the
 * empty-selection hint or the scrolling detail pane. Within the detail pane, each section is shown
 * or hidden by its own boolean property, and small static helpers give the repeated widgets their
 * style classes and bindings.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using ObsaRel.Desktop.ViewModels.Crm;
using ObsaRel.Shared.Crm;
using ObsaRel.Shared.Dtos;
using ObsaRel.Shared.Listeler;

namespace ObsaRel.Desktop.Views.Crm;

public partial class BasvurularView : UserControl
{
    /// <summary>
    /// The tree is built once and assigned as Content; its path bindings resolve against whatever
    /// DataContext this control has and re-evaluate when it changes, so swapping the view model
    /// needs no rebuild.
    /// </summary>
    public BasvurularView()
    {
        Content = SayfaOlustur();
    }

    /// <summary>
    /// Two rows, Auto then star: the header takes its natural height and the body gets the rest,
    /// which gives the list and the detail ScrollViewer a bounded height to scroll within.
    /// </summary>
    private Control SayfaOlustur()
    {
        var kok = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            Margin = new Thickness(24, 18, 24, 16)
        };

        var baslik = BaslikOlustur();
        Grid.SetRow(baslik, 0);
        kok.Children.Add(baslik);

        var govde = GovdeOlustur();
        Grid.SetRow(govde, 1);
        kok.Children.Add(govde);

        return kok;
    }

    /// <summary>
    /// Title texts sit in the star column and the button in the Auto column, so the button hugs the
    /// right edge however wide the window is.
    /// </summary>
    private Control BaslikOlustur()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 14)
        };

        var yazilar = new StackPanel();
        Grid.SetColumn(yazilar, 0);
        var baslik = new TextBlock { Text = "Başvuru Havuzu" };
        baslik.Classes.Add("sayfa-baslik");
        yazilar.Children.Add(baslik);
        var altBaslik = new TextBlock { Text = "WhatsApp'tan düşen başvurular — durum akışı, arama kayıtları ve kayda dönüşüm" };
        altBaslik.Classes.Add("sayfa-alt");
        yazilar.Children.Add(altBaslik);
        grid.Children.Add(yazilar);

        var yeniButon = new Button
        {
            Content = "＋ Yeni başvuru",
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(yeniButon, 1);
        yeniButon.Classes.Add("accent");
        // Hiding the button also makes its flyout form unreachable, so BasvuruEkleyebilir alone
        // gates manual entry from this screen.
        yeniButon.Bind(Visual.IsVisibleProperty, new Binding("BasvuruEkleyebilir"));
        // The form is created once, when the header is built, not each time the flyout opens, so
        // its text boxes are the same instances on every opening.
        yeniButon.Flyout = new Flyout
        {
            Placement = PlacementMode.BottomEdgeAlignedRight,
            Content = YeniBasvuruFormu()
        };
        grid.Children.Add(yeniButon);

        return grid;
    }

    /// <summary>
    /// The asterisk on the phone watermark is only a hint; nothing in this form checks the fields,
    /// so any requirement is left to the command behind "Havuza ekle".
    /// </summary>
    private Control YeniBasvuruFormu()
    {
        var panel = new StackPanel
        {
            Spacing = 8,
            Width = 280,
            Margin = new Thickness(4)
        };
        panel.Children.Add(Bolum("TELEFONLA GELEN BAŞVURU"));
        panel.Children.Add(Metin("Telefon *", "YeniTelefon"));
        panel.Children.Add(Metin("Ad soyad", "YeniAd"));
        panel.Children.Add(Metin("Kaynak (ör. Tabela, Tavsiye)", "YeniKaynak"));
        panel.Children.Add(Metin("Not / ilk mesaj", "YeniMesaj"));
        panel.Children.Add(Vurgulu("Havuza ekle", "YeniBasvuruOlusturCommand"));
        return panel;
    }

    /// <summary>
    /// The list column is fixed at 390 pixels and the detail side takes all remaining width.
    /// </summary>
    private Control GovdeOlustur()
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("390,*") };

        var listeKutusu = Kutu(ListePaneli());
        Grid.SetColumn(listeKutusu, 0);
        // Padding and margin are set after Kutu returns because Kutu only wraps and adds a style
        // class; the 14-pixel right margin is the gap between the two columns.
        listeKutusu.Padding = new Thickness(12);
        listeKutusu.Margin = new Thickness(0, 0, 14, 0);
        grid.Children.Add(listeKutusu);

        var bosSecim = BosSecimPaneli();
        Grid.SetColumn(bosSecim, 1);
        grid.Children.Add(bosSecim);

        // Wrapping the detail in a ScrollViewer lets a tall detail pane scroll on its own while
        // the list column stays in place.
        var detay = new ScrollViewer();
        Grid.SetColumn(detay, 1);
        // The detail pane and the empty-selection panel share column 1 and rely on opposite
        // converters on the same "Secilen" path, so exactly one of them is visible at a time;
        // changing one converter without the other leaves both shown or both hidden.
        detay.Bind(Visual.IsVisibleProperty, new Binding("Secilen") { Converter = ObjectConverters.IsNotNull });
        detay.Content = DetayPaneli();
        grid.Children.Add(detay);

        return grid;
    }

    /// <summary>
    /// Rows are search, filters, list and status text; only the list row is star-sized, so the list
    /// absorbs the spare height and scrolls internally.
    /// </summary>
    private Control ListePaneli()
    {
        var grid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto") };

        var arama = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 8)
        };
        Grid.SetRow(arama, 0);
        var aramaKutusu = Metin("Telefon veya ad ara...", "Arama");
        Grid.SetColumn(aramaKutusu, 0);
        arama.Children.Add(aramaKutusu);
        var ara = new Button
        {
            Content = "Ara",
            Margin = new Thickness(6, 0, 0, 0)
        };
        Grid.SetColumn(ara, 1);
        // Enter yalnız arama kutusundayken arar: başka kutuda Enter listeyi yenileyip seçimi kapatmasın.
        ara.Bind(Button.IsDefaultProperty, new Binding("IsFocused") { Source = aramaKutusu });
        // The button only runs YenileCommand; the typed query reaches the view model separately
        // through the Arama binding on the text box.
        ara.Bind(Button.CommandProperty, new Binding("YenileCommand"));
        arama.Children.Add(ara);
        grid.Children.Add(arama);

        var filtre = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 10)
        };
        Grid.SetRow(filtre, 1);
        // The filter items are assigned once at build time rather than bound, so the list is fixed
        // for the lifetime of this view.
        var durumSecimi = new ComboBox
        {
            ItemsSource = BasvurularViewModel.DurumFiltreleri,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemTemplate = new FuncDataTemplate<DurumFiltre>((_, _) => DurumFiltreSablonu())
        };
        Grid.SetColumn(durumSecimi, 0);
        durumSecimi.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SecilenFiltre"));
        filtre.Children.Add(durumSecimi);
        var bugun = new ToggleButton
        {
            Content = "📞 Bugün",
            FontSize = 12,
            Margin = new Thickness(6, 0, 0, 0)
        };
        Grid.SetColumn(bugun, 1);
        // IsChecked is bound to SadeceAranacaklar, so toggling the button and setting that
        // property from code stay in step.
        bugun.Bind(ToggleButton.IsCheckedProperty, new Binding("SadeceAranacaklar"));
        ToolTip.SetTip(bugun, "Sadece bugün aranacakları göster");
        filtre.Children.Add(bugun);
        grid.Children.Add(filtre);

        var liste = new ListBox
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(0),
            ItemTemplate = new FuncDataTemplate<BasvuruSatiri>((_, _) => BasvuruSatiriSablonu())
        };
        Grid.SetRow(liste, 2);
        liste.Bind(ItemsControl.ItemsSourceProperty, new Binding("Liste"));
        // This two-way SelectedItem binding is the single link between the list and the detail
        // side: selecting a row sets Secilen, and setting Secilen to null from code clears the
        // selection and brings back the empty-selection panel.
        liste.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("Secilen"));
        grid.Children.Add(liste);

        var durumYazisi = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(2, 8, 0, 0),
            FontSize = 12
        };
        Grid.SetRow(durumYazisi, 3);
        // Status messages wrap within the fixed list width instead of widening the column.
        durumYazisi.Bind(TextBlock.TextProperty, new Binding("DurumMesaji"));
        SolukMetin(durumYazisi);
        grid.Children.Add(durumYazisi);

        return grid;
    }

    /// <summary>
    /// Centred hint shown in column 1 while nothing is selected.
    /// </summary>
    private Control BosSecimPaneli()
    {
        var panel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Spacing = 8
        };
        panel.Bind(Visual.IsVisibleProperty, new Binding("Secilen") { Converter = ObjectConverters.IsNull });

        panel.Children.Add(new TextBlock
        {
            Text = "👈",
            FontSize = 34,
            HorizontalAlignment = HorizontalAlignment.Center
        });
        panel.Children.Add(new TextBlock
        {
            Text = "Bir başvuru seçin",
            FontSize = 16,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center
        });
        var aciklama = new TextBlock
        {
            Text = "Mesajlar, arama geçmişi ve işlemler burada görünecek.",
            FontSize = 12.5,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        SolukMetin(aciklama);
        panel.Children.Add(aciklama);

        return panel;
    }

    /// <summary>
    /// A boxed top area holds the identity row and the editable info row, and below it two equal
    /// columns hold the action panels on the left and the history lists on the right; the 7-pixel
    /// inner margins add up to the same 14-pixel gap used as vertical spacing.
    /// </summary>
    private Control DetayPaneli()
    {
        var panel = new StackPanel { Spacing = 14 };

        var ust = new StackPanel { Spacing = 12 };
        ust.Children.Add(KunyeSatiri());
        ust.Children.Add(BilgiSatiri());
        panel.Children.Add(Kutu(ust));

        var iki = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };

        var sol = new StackPanel
        {
            Spacing = 14,
            Margin = new Thickness(0, 0, 7, 0)
        };
        Grid.SetColumn(sol, 0);
        sol.Children.Add(GorusmePaneli());
        sol.Children.Add(KayitPaneli());
        sol.Children.Add(EkBilgiPaneli());
        iki.Children.Add(sol);

        var sag = new StackPanel
        {
            Spacing = 14,
            Margin = new Thickness(7, 0, 0, 0)
        };
        Grid.SetColumn(sag, 1);
        // Each history list gets its own height cap, 300 for messages and 260 for calls, so
        // neither can push the other far down; the paths are read from the view model, not from
        // Secilen.
        sag.Children.Add(GecmisPaneli("WHATSAPP MESAJLARI", 300, "Mesajlar",
            new FuncDataTemplate<MesajDto>((_, _) => MesajSablonu())));
        sag.Children.Add(GecmisPaneli("ARAMA GEÇMİŞİ", 260, "Aramalar",
            new FuncDataTemplate<AramaDto>((_, _) => AramaSablonu())));
        iki.Children.Add(sag);

        panel.Children.Add(iki);
        return panel;
    }

    /// <summary>
    /// Every path here starts at Secilen, so while nothing is selected, or a member on the path is
    /// missing, each binding shows its FallbackValue instead of resolving.
    /// </summary>
    private Control KunyeSatiri()
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };

        var avatar = new Border
        {
            Width = 52,
            Height = 52,
            CornerRadius = new CornerRadius(26)
        };
        Grid.SetColumn(avatar, 0);
        // The fallback is a colour string that the binding converts to a brush; the badge below
        // repeats the same colour, so change both together.
        avatar.Bind(Border.BackgroundProperty, new Binding("Secilen.DurumRenk") { FallbackValue = "#3B82F6" });
        var basHarf = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 21,
            Foreground = Brushes.White,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        basHarf.Bind(TextBlock.TextProperty, new Binding("Secilen.BasHarf") { FallbackValue = "#" });
        avatar.Child = basHarf;
        grid.Children.Add(avatar);

        var kimlik = new StackPanel
        {
            Margin = new Thickness(14, 0, 14, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 2
        };
        Grid.SetColumn(kimlik, 1);
        var ad = new TextBlock
        {
            FontSize = 19,
            FontWeight = FontWeight.Bold
        };
        ad.Bind(TextBlock.TextProperty, new Binding("Secilen.AdSoyad") { FallbackValue = "" });
        kimlik.Children.Add(ad);

        var etiketler = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10
        };
        var durumRozeti = new Border
        {
            CornerRadius = new CornerRadius(9),
            Padding = new Thickness(9, 2, 9, 2)
        };
        durumRozeti.Bind(Border.BackgroundProperty, new Binding("Secilen.DurumRenk") { FallbackValue = "#3B82F6" });
        var durumYazisi = new TextBlock
        {
            FontSize = 11,
            Foreground = Brushes.White,
            FontWeight = FontWeight.SemiBold
        };
        durumYazisi.Bind(TextBlock.TextProperty, new Binding("Secilen.DurumEtiket") { FallbackValue = "" });
        durumRozeti.Child = durumYazisi;
        etiketler.Children.Add(durumRozeti);

        var kaynak = new TextBlock
        {
            FontSize = 11.5,
            VerticalAlignment = VerticalAlignment.Center
        };
        kaynak.Bind(TextBlock.TextProperty, new Binding("Secilen.Dto.Kaynak")
        {
            StringFormat = "Kaynak: {0}",
            FallbackValue = ""
        });
        SolukMetin(kaynak);
        // The source text uses a fallback of an empty string, so without this separate visibility
        // binding a null source would still leave an empty "Kaynak:" slot taking space in the row;
        // an empty but non-null source still shows "Kaynak: " because IsNotNull only tests for
        // null.
        kaynak.Bind(Visual.IsVisibleProperty, new Binding("Secilen.Dto.Kaynak")
        {
            FallbackValue = "False",
            Converter = ObjectConverters.IsNotNull
        });
        etiketler.Children.Add(kaynak);
        kimlik.Children.Add(etiketler);
        grid.Children.Add(kimlik);

        var atama = new StackPanel
        {
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(atama, 2);
        // The whole assignment block, picker and button, is shown or hidden together through
        // AtamaGorunur.
        atama.Bind(Visual.IsVisibleProperty, new Binding("AtamaGorunur"));
        var satisci = new ComboBox
        {
            Width = 190,
            PlaceholderText = "Satışçı seç",
            ItemTemplate = new FuncDataTemplate<KullaniciOzetDto>((_, _) => SatisciSablonu())
        };
        satisci.Bind(ItemsControl.ItemsSourceProperty, new Binding("Kullanicilar"));
        // Choosing a user only updates SecilenKullanici; nothing is assigned until the Ata button
        // runs AtaCommand.
        satisci.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SecilenKullanici"));
        atama.Children.Add(satisci);
        var ata = new Button
        {
            Content = "Ata",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            FontSize = 12,
            Padding = new Thickness(10, 5, 10, 5)
        };
        ata.Bind(Button.CommandProperty, new Binding("AtaCommand"));
        atama.Children.Add(ata);
        grid.Children.Add(atama);

        return grid;
    }

    private Control BilgiSatiri()
    {
        // Columns are star for the name, a fixed 220 for the training picker, then Auto for the
        // two check boxes and the save button, so only the name box grows with the window.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,220,Auto,Auto,Auto") };

        var adSoyad = Metin("Ad soyad", "DuzenlenenAd");
        Grid.SetColumn(adSoyad, 0);
        adSoyad.Margin = new Thickness(0, 0, 10, 0);
        grid.Children.Add(adSoyad);

        // This picker and the one in the conversion panel share the Egitimler source but bind
        // different selection properties, IlgilenilenEgitim here and DonusumEgitim there, so
        // choosing in one does not move the other.
        var egitim = new ComboBox
        {
            PlaceholderText = "İlgilendiği eğitim",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 0, 10, 0),
            ItemTemplate = new FuncDataTemplate<EgitimDto>((_, _) => DuzenEgitimSablonu())
        };
        Grid.SetColumn(egitim, 1);
        egitim.Bind(ItemsControl.ItemsSourceProperty, new Binding("Egitimler"));
        egitim.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("IlgilenilenEgitim"));
        grid.Children.Add(egitim);

        var kvkk = new CheckBox
        {
            Content = "KVKK onayı",
            FontSize = 12,
            Margin = new Thickness(0, 0, 10, 0)
        };
        Grid.SetColumn(kvkk, 2);
        kvkk.Bind(ToggleButton.IsCheckedProperty, new Binding("KvkkRiza"));
        grid.Children.Add(kvkk);

        var pazarlama = new CheckBox
        {
            Content = "Pazarlama izni",
            FontSize = 12,
            Margin = new Thickness(0, 0, 10, 0)
        };
        Grid.SetColumn(pazarlama, 3);
        pazarlama.Bind(ToggleButton.IsCheckedProperty, new Binding("PazarlamaIzni"));
        grid.Children.Add(pazarlama);

        var kaydet = new Button
        {
            Content = "Kaydet",
            FontSize = 12
        };
        Grid.SetColumn(kaydet, 4);
        // The save button has only a command binding, so whether it is enabled follows that
        // command's own state.
        kaydet.Bind(Button.CommandProperty, new Binding("BilgileriKaydetCommand"));
        grid.Children.Add(kaydet);

        return grid;
    }

    private Control GorusmePaneli()
    {
        // The status target and the reason share one row at half width each; the whole box is
        // shown only while AramaGorunur is true.
        var panel = new StackPanel { Spacing = 8 };
        panel.Children.Add(Bolum("GÖRÜŞME SONUCU"));

        var secimler = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
        // The target statuses, like the filters, are a static list assigned once, not bound.
        var hedef = new ComboBox
        {
            ItemsSource = BasvurularViewModel.DurumHedefleri,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 0, 3, 0),
            ItemTemplate = new FuncDataTemplate<DurumHedef>((_, _) => DurumHedefSablonu())
        };
        Grid.SetColumn(hedef, 0);
        hedef.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("YeniDurum"));
        secimler.Children.Add(hedef);

        var neden = new ComboBox
        {
            PlaceholderText = "Vazgeçme nedeni *",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(3, 0, 0, 0),
            ItemTemplate = new FuncDataTemplate<ListeOgesiDto>((_, _) => VazgecmeNedeniSablonu())
        };
        Grid.SetColumn(neden, 1);
        neden.Bind(ItemsControl.ItemsSourceProperty, new Binding("Nedenler"));
        neden.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SecilenNeden"));
        // The reason picker is hidden rather than disabled when not needed, so a value chosen
        // earlier can stay in SecilenNeden after the target changes; the view model
        // decides whether to use it.
        neden.Bind(Visual.IsVisibleProperty, new Binding("NedenGorunur"));
        secimler.Children.Add(neden);
        panel.Children.Add(secimler);

        var not = Metin("Görüşme notu", "AramaNotu");
        // Metin returns a TextBox, so the note can be given multiple-line entry and a fixed
        // 64-pixel height after creation; Enter here adds a line break and does not trigger the
        // search button.
        not.AcceptsReturn = true;
        not.Height = 64;
        panel.Children.Add(not);

        var tekrar = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        var tarih = new DatePicker();
        // SelectedDate is a nullable DateTimeOffset, so TekrarAramaTarihi must hold that type or
        // something the binding can convert to it; clearing the picker sends null.
        tarih.Bind(DatePicker.SelectedDateProperty, new Binding("TekrarAramaTarihi"));
        tekrar.Children.Add(tarih);
        var tekrarYazisi = new TextBlock
        {
            Text = "tekrar aranacak",
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center
        };
        SolukMetin(tekrarYazisi);
        tekrar.Children.Add(tekrarYazisi);
        panel.Children.Add(tekrar);

        panel.Children.Add(Vurgulu("Aramayı kaydet", "AramayiKaydetCommand"));

        var kutu = Kutu(panel);
        // Visibility is bound on the outer Kutu so the border and padding disappear with the
        // content, leaving no empty frame.
        kutu.Bind(Visual.IsVisibleProperty, new Binding("AramaGorunur"));
        return kutu;
    }

    /// <summary>
    /// The conversion form collects a training, an optional ID number and three amounts, and is
    /// shown only while DonusumGorunur is true.
    /// </summary>
    private Control KayitPaneli()
    {
        var panel = new StackPanel { Spacing = 8 };
        panel.Children.Add(Bolum("🎓 KAYDA DÖNÜŞTÜR"));

        var egitim = new ComboBox
        {
            PlaceholderText = "Eğitim seçin",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemTemplate = new FuncDataTemplate<EgitimDto>((_, _) => KayitEgitimSablonu())
        };
        egitim.Bind(ItemsControl.ItemsSourceProperty, new Binding("Egitimler"));
        egitim.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("DonusumEgitim"));
        panel.Children.Add(egitim);

        panel.Children.Add(Metin("TC kimlik no (isteğe bağlı)", "DonusumTcNo"));

        var tutarlar = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*,*") };
        // The amounts are typed as plain text; any conversion to numbers happens in the binding or
        // the view model, not here.
        var ucret = Metin("Ücret", "DonusumUcret");
        Grid.SetColumn(ucret, 0);
        // Margins of 0/3, 3/3 and 3/0 give equal 6-pixel gaps between the three amount boxes with
        // flush outer edges.
        ucret.Margin = new Thickness(0, 0, 3, 0);
        tutarlar.Children.Add(ucret);
        var pesinat = Metin("Peşinat", "DonusumPesinat");
        Grid.SetColumn(pesinat, 1);
        pesinat.Margin = new Thickness(3, 0, 3, 0);
        tutarlar.Children.Add(pesinat);
        var taksit = Metin("Taksit", "DonusumTaksit");
        Grid.SetColumn(taksit, 2);
        taksit.Margin = new Thickness(3, 0, 0, 0);
        tutarlar.Children.Add(taksit);
        panel.Children.Add(tutarlar);

        panel.Children.Add(Vurgulu("Kaydı oluştur", "DonusturCommand"));

        var kutu = Kutu(panel);
        kutu.Bind(Visual.IsVisibleProperty, new Binding("DonusumGorunur"));
        return kutu;
    }

    /// <summary>
    /// The box is hidden entirely while EkBilgiVar is false.
    /// </summary>
    private Control EkBilgiPaneli()
    {
        var panel = new StackPanel { Spacing = 8 };
        panel.Children.Add(Bolum("EK BİLGİLER"));

        var ozelAlanlar = new OzelAlanlarPanel();
        // The custom-fields panel gets its own DataContext from "EkBilgiler", so bindings inside
        // it resolve against that object, not against this view's view model.
        ozelAlanlar.Bind(StyledElement.DataContextProperty, new Binding("EkBilgiler"));
        panel.Children.Add(ozelAlanlar);

        // This button sits outside OzelAlanlarPanel, so its command path resolves against the
        // screen's view model, not against EkBilgiler.
        panel.Children.Add(Vurgulu("Ek bilgileri kaydet", "EkBilgiKaydetCommand"));

        var kutu = Kutu(panel);
        kutu.Bind(Visual.IsVisibleProperty, new Binding("EkBilgiVar"));
        return kutu;
    }

    /// <summary>
    /// A reusable history section: a heading plus a read-only item list bound to kaynakYolu on the
    /// inherited DataContext, capped in height. For example, "WHATSAPP MESAJLARI", 300, "Mesajlar"
    /// gives a list of the Mesajlar items that grows up to 300 pixels and then scrolls.
    /// </summary>
    private static Control GecmisPaneli(string baslik, double enFazlaYukseklik, string kaynakYolu, IDataTemplate sablon)
    {
        var panel = new StackPanel { Spacing = 8 };
        panel.Children.Add(Bolum(baslik));

        // ItemsControl has no selection, so entries are display-only; the given template decides
        // how each record looks.
        var kayitlar = new ItemsControl { ItemTemplate = sablon };
        kayitlar.Bind(ItemsControl.ItemsSourceProperty, new Binding(kaynakYolu));
        panel.Children.Add(new ScrollViewer
        {
            MaxHeight = enFazlaYukseklik,
            Content = kayitlar
        });

        return Kutu(panel);
    }

    /// <summary>
    /// Only wraps the content and adds the "panel" class; spacing and look come from that style,
    /// and callers set margin, padding or visibility on the returned Border.
    /// </summary>
    private static Border Kutu(Control icerik)
    {
        var kutu = new Border { Child = icerik };
        kutu.Classes.Add("panel");
        return kutu;
    }

    /// <summary>
    /// Section headings get their look only from the "bolum" style class.
    /// </summary>
    private static TextBlock Bolum(string metin)
    {
        var bolum = new TextBlock { Text = metin };
        bolum.Classes.Add("bolum");
        return bolum;
    }

    /// <summary>
    /// Returns the concrete TextBox so callers can still set margins, height or multiple-line
    /// entry; the watermark shows only while the text is empty.
    /// </summary>
    private static TextBox Metin(string filigran, string yol)
    {
        var kutu = new TextBox { Watermark = filigran };
        kutu.Bind(TextBox.TextProperty, new Binding(yol));
        return kutu;
    }

    /// <summary>
    /// Full-width accent button whose command is found by path, so the same helper serves every
    /// primary action.
    /// </summary>
    private static Button Vurgulu(string icerik, string komutYolu)
    {
        var buton = new Button { Content = icerik };
        buton.Classes.Add("accent");
        buton.Bind(Button.CommandProperty, new Binding(komutYolu));
        buton.HorizontalAlignment = HorizontalAlignment.Stretch;
        buton.HorizontalContentAlignment = HorizontalAlignment.Center;
        return buton;
    }

    /// <summary>
    /// A dynamic resource keeps the muted brush in step with runtime resource changes such as a
    /// theme switch, which a value read once would not follow.
    /// </summary>
    private static void SolukMetin(TextBlock metin)
    {
        metin.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SolukMetinFirca"));
    }
}
