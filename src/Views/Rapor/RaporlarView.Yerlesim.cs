/*
 * Builds the whole report page in code: a header row with title, status line, branch and date
 * filters, a refresh button and a busy bar, and below it a TabControl with four report tabs. Every
 * data-bearing control binds by property name to the inherited DataContext, so renaming a property
 * there silently breaks the matching string here. Each tab's visibility is bound to its own flag,
 * and one handler shared by all tabs moves the selection away from a tab that becomes hidden.
 * Small static helpers build the repeated cards, CSV buttons, column headers and faded text brush
 * so their look stays the same.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using ObsaRel.Desktop.ViewModels.Rapor;
using ObsaRel.Shared.Dtos;
using ObsaRel.Shared.Kayit;
using ObsaRel.Shared.Rapor;

namespace ObsaRel.Desktop.Views.Rapor;

public partial class RaporlarView : UserControl
{
    /// <summary>
    /// SVG-style path data used by all three income cards; GelirKarti hands it as a binding Source
    /// through GeometriDonusturucu.Ornek into PathIcon.Data rather than assigning it directly.
    /// </summary>
    private const string CuzdanIkonu = "M21 18v1c0 1.1-.9 2-2 2H5c-1.11 0-2-.9-2-2V5c0-1.1.89-2 2-2h14c1.1 0 2 .9 2 2v1h-9c-1.11 0-2 .9-2 2v8c0 1.1.89 2 2 2h9zm-9-2h10V8H12v8zm4-2.5c-.83 0-1.5-.67-1.5-1.5s.67-1.5 1.5-1.5 1.5.67 1.5 1.5-.67 1.5-1.5 1.5z";

    /// <summary>
    /// Row 0 (Auto) takes the header's natural height and row 1 (*) gives the tabs the rest. The
    /// order of Children does not place them: UstSatiriOlustur and SekmeleriOlustur each set their
    /// own Grid.Row, and without those both would land in row 0 and overlap.
    /// </summary>
    private void InitializeComponent()
    {
        Content = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            Margin = new Thickness(24, 18, 24, 16),
            Children = { UstSatiriOlustur(), SekmeleriOlustur() }
        };
    }

    /// <summary>
    /// Lays the title block and the filter strip side by side in a "*,Auto" grid, so the filters
    /// keep their natural width and only the title column shrinks or grows when the window is
    /// resized.
    /// </summary>
    private Control UstSatiriOlustur()
    {
        // The status line takes its brush from the VurguFirca resource through
        // DynamicResourceExtension, so it follows resource changes at runtime instead of being
        // fixed when the control is built.
        var baslik = new StackPanel
        {
            Children =
            {
                new TextBlock { Classes = { "sayfa-baslik" }, Text = "Raporlar" },
                new TextBlock { Classes = { "sayfa-alt" }, Text = "Performans, dönüşüm, gelir ve sertifika raporları — CSV dışa aktarımlı" },
                // Status line: CSV, renewal and error messages the view model writes to Durum.
                new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("Durum"),
                    FontSize = 12,
                    TextWrapping = TextWrapping.Wrap,
                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("VurguFirca")
                }
            }
        };
        // Column 0 is the star column of the "*,Auto" grid created further down.
        Grid.SetColumn(baslik, 0);

        // The placeholder text shows only while SecilenSube is null.
        var subeSecici = new ComboBox
        {
            Width = 160,
            [!ComboBox.ItemsSourceProperty] = new Binding("Subeler"),
            [!ComboBox.SelectedItemProperty] = new Binding("SecilenSube"),
            PlaceholderText = "Tüm şubeler",
            ItemTemplate = new FuncDataTemplate<SubeDto>(SubeSablonu)
        };

        // The button binds YenileCommand, and the progress bar is visible only while Mesgul
        // is true.
        var filtreler = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                subeSecici,
                new DatePicker { [!DatePicker.SelectedDateProperty] = new Binding("Baslangic") },
                new TextBlock { Text = "—", VerticalAlignment = VerticalAlignment.Center, Opacity = 0.5 },
                new DatePicker { [!DatePicker.SelectedDateProperty] = new Binding("Bitis") },
                new Button
                {
                    Classes = { "accent" },
                    Content = "Raporla",
                    [!Button.CommandProperty] = new Binding("YenileCommand")
                },
                new ProgressBar
                {
                    IsIndeterminate = true,
                    Width = 70,
                    [!Visual.IsVisibleProperty] = new Binding("Mesgul")
                }
            }
        };
        // The filter strip goes in the Auto column. The two date pickers feed Baslangic and Bitis,
        // and the combo feeds SecilenSube, all on the same DataContext that YenileCommand runs
        // against.
        Grid.SetColumn(filtreler, 1);

        // A 12px bottom margin separates the header from the tabs; each child's column was set
        // just after it was built.
        var ust = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 12),
            Children = { baslik, filtreler }
        };
        // Row 0 of the outer grid built in InitializeComponent.
        Grid.SetRow(ust, 0);
        return ust;
    }

    /// <summary>
    /// Creates the four report tabs in a fixed order and wires one IsVisible listener per tab. All
    /// four listeners share the same TabControl, so any tab's visibility change can correct the
    /// selection.
    /// </summary>
    private Control SekmeleriOlustur()
    {
        var sekmeler = new TabControl
        {
            Items = { PerformansSekmesi(), DonusumSekmesi(), GelirSekmesi(), SertifikaSekmesi() }
        };
        // A hidden tab would still show its content while selected, so the selection moves to the
        // first visible tab whenever the selected one is hidden.
        foreach (var sekme in sekmeler.Items.OfType<TabItem>())
            sekme.PropertyChanged += (_, e) =>
            {
                // The check runs on a visibility change of any tab, not only the selected one. For
                // example, if Performans is selected and PerformansGorunur turns false while
                // Dönüşüm is visible, the selection jumps to Dönüşüm. If every tab is hidden,
                // FirstOrDefault returns null and nothing stays selected. If the selection was
                // already on a hidden tab when another tab becomes visible, that tab is picked.
                if (e.Property == Visual.IsVisibleProperty && sekmeler.SelectedItem is TabItem { IsVisible: false })
                    sekmeler.SelectedItem = sekmeler.Items.OfType<TabItem>().FirstOrDefault(t => t.IsVisible);
            };
        // The star row, so the tabs and their inner ScrollViewers get a bounded height.
        Grid.SetRow(sekmeler, 1);
        return sekmeler;
    }

    /// <summary>
    /// Toolbar in an Auto row, performance list in a star row. The list's ScrollViewer only scrolls
    /// because the star row gives it a finite height; in an Auto row it would grow with the content
    /// and push rows off the page.
    /// </summary>
    private TabItem PerformansSekmesi()
    {
        var araclar = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            Margin = new Thickness(0, 0, 0, 8),
            Children =
            {
                new Button
                {
                    Content = "⬇ CSV'ye aktar",
                    [!Button.CommandProperty] = new Binding("PerformansCsvCommand"),
                    FontSize = 12
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("PerformansOzet"),
                    FontSize = 12,
                    VerticalAlignment = VerticalAlignment.Center,
                    [!TextBlock.ForegroundProperty] = SolukMetin()
                }
            }
        };
        // Toolbar row: the CSV button and the PerformansOzet summary text sit next to each other.
        Grid.SetRow(araclar, 0);

        // The FuncDataTemplate applies only to items of type PerformansSatiri, so items of any
        // other type in the Performans collection would not use this row layout.
        var liste = new ScrollViewer
        {
            Content = new ItemsControl
            {
                [!ItemsControl.ItemsSourceProperty] = new Binding("Performans"),
                ItemTemplate = new FuncDataTemplate<PerformansSatiri>(PerformansSatiriSablonu)
            }
        };
        Grid.SetRow(liste, 1);

        // The bound PerformansGorunur flag drives the selection handler in SekmeleriOlustur when
        // it changes.
        return new TabItem
        {
            Header = "Performans",
            [!Visual.IsVisibleProperty] = new Binding("PerformansGorunur"),
            Content = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*"),
                Margin = new Thickness(0, 10, 0, 0),
                Children = { araclar, liste }
            }
        };
    }

    /// <summary>
    /// Three equal star columns, each holding a top-aligned panel so each panel is only as tall as
    /// its own content. The margins (right 10 on the first, 10 on both sides of the middle, left 10
    /// on the last) leave a 20px gap between neighbouring panels.
    /// </summary>
    private TabItem DonusumSekmesi()
    {
        // Funnel panel. Its header carries a pill badge whose text comes from HuniToplam through
        // StringFormat, e.g. 42 becomes "42 başvuru". The badge fill uses the same VurguFirca
        // resource as the status line, with white text on top.
        var huni = new Border
        {
            Classes = { "panel" },
            Margin = new Thickness(0, 0, 10, 0),
            VerticalAlignment = VerticalAlignment.Top,
            Child = new StackPanel
            {
                Spacing = 10,
                Children =
                {
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 8,
                        Children =
                        {
                            new TextBlock { Classes = { "bolum" }, Text = "DÖNÜŞÜM HUNİSİ", VerticalAlignment = VerticalAlignment.Center },
                            new Border
                            {
                                [!Border.BackgroundProperty] = new DynamicResourceExtension("VurguFirca"),
                                CornerRadius = new CornerRadius(9),
                                Padding = new Thickness(8, 1, 8, 1),
                                Child = new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Binding("HuniToplam") { StringFormat = "{0} başvuru" },
                                    FontSize = 10.5,
                                    FontWeight = FontWeight.Bold,
                                    Foreground = Brushes.White
                                }
                            }
                        }
                    },
                    new ItemsControl
                    {
                        [!ItemsControl.ItemsSourceProperty] = new Binding("Huni"),
                        ItemTemplate = new FuncDataTemplate<HuniSatiri>(HuniSatiriSablonu)
                    }
                }
            }
        };
        // Column 0 of the three-column grid returned below.
        Grid.SetColumn(huni, 0);

        // The ad-source panel's header carries its own small CSV button, bound to KaynakCsvCommand
        // through CsvDugmesi.
        var kaynaklar = new Border
        {
            Classes = { "panel" },
            Margin = new Thickness(10, 0, 10, 0),
            VerticalAlignment = VerticalAlignment.Top,
            Child = new StackPanel
            {
                Spacing = 10,
                Children =
                {
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 8,
                        Children =
                        {
                            new TextBlock { Classes = { "bolum" }, Text = "REKLAM KAYNAKLARI", VerticalAlignment = VerticalAlignment.Center },
                            CsvDugmesi("KaynakCsvCommand")
                        }
                    },
                    new ItemsControl
                    {
                        [!ItemsControl.ItemsSourceProperty] = new Binding("Kaynaklar"),
                        ItemTemplate = new FuncDataTemplate<KaynakSatiri>(KaynakSatiriSablonu)
                    }
                }
            }
        };
        // Middle column.
        Grid.SetColumn(kaynaklar, 1);

        // The loss-reasons panel has no CSV button. The note under the list is fixed text, not
        // bound.
        var kayiplar = new Border
        {
            Classes = { "panel" },
            Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Top,
            Child = new StackPanel
            {
                Spacing = 10,
                Children =
                {
                    new TextBlock { Classes = { "bolum" }, Text = "KAYIP (VAZGEÇME) NEDENLERİ" },
                    new ItemsControl
                    {
                        [!ItemsControl.ItemsSourceProperty] = new Binding("Kayiplar"),
                        ItemTemplate = new FuncDataTemplate<KayipSatiri>(KayipSatiriSablonu)
                    },
                    new TextBlock
                    {
                        Text = "Vazgeçen her başvuruda neden seçimi zorunludur; bu rapor oradan beslenir.",
                        FontSize = 10.5,
                        TextWrapping = TextWrapping.Wrap,
                        [!TextBlock.ForegroundProperty] = SolukMetin()
                    }
                }
            }
        };
        // Right-hand column.
        Grid.SetColumn(kayiplar, 2);

        // The tab's visibility follows HuniGorunur.
        return new TabItem
        {
            Header = "Dönüşüm",
            [!Visual.IsVisibleProperty] = new Binding("HuniGorunur"),
            Content = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,*,*"),
                Margin = new Thickness(0, 10, 0, 0),
                Children = { huni, kaynaklar, kayiplar }
            }
        };
    }

    /// <summary>
    /// Income tab: the summary cards sit in an Auto row above the monthly list, and the whole grid
    /// sits inside a ScrollViewer.
    /// </summary>
    private TabItem GelirSekmesi()
    {
        // The WrapPanel moves cards to a new line when the tab is narrower than the three MinWidth
        // 215 cards plus their content. Each card binds a nested path under Gelir, so one Gelir
        // object supplies all three amounts.
        var kartlar = new WrapPanel
        {
            Children =
            {
                GelirKarti(0xFF0E9488, "Gelir.Tahsilat", "Dönem tahsilatı"),
                GelirKarti(0xFFD97706, "Gelir.BekleyenTaksit", "Bekleyen taksit"),
                GelirKarti(0xFFE5484D, "Gelir.GecikenBorc", "Geciken borç")
            }
        };
        Grid.SetRow(kartlar, 0);

        // Capped at 720px and left-aligned so the monthly list does not stretch across wide
        // windows.
        var aylik = new Border
        {
            Classes = { "panel" },
            VerticalAlignment = VerticalAlignment.Top,
            MaxWidth = 720,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 4, 0, 0),
            Child = new StackPanel
            {
                Spacing = 10,
                Children =
                {
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 8,
                        Children =
                        {
                            new TextBlock { Classes = { "bolum" }, Text = "AYLIK TAHSİLAT", VerticalAlignment = VerticalAlignment.Center },
                            CsvDugmesi("GelirCsvCommand")
                        }
                    },
                    new ItemsControl
                    {
                        [!ItemsControl.ItemsSourceProperty] = new Binding("AylikGelirler"),
                        ItemTemplate = new FuncDataTemplate<AylikGelir>(AylikGelirSablonu)
                    }
                }
            }
        };
        // The star row, below the cards.
        Grid.SetRow(aylik, 1);

        return new TabItem
        {
            Header = "Gelir",
            [!Visual.IsVisibleProperty] = new Binding("GelirGorunur"),
            // A long date range gives more monthly rows than the page holds, so the tab scrolls.
            Content = new ScrollViewer
            {
                Content = new Grid
                {
                    RowDefinitions = new RowDefinitions("Auto,*"),
                    Margin = new Thickness(0, 10, 0, 0),
                    Children = { kartlar, aylik }
                }
            }
        };
    }

    /// <summary>
    /// Certificate tab: three panels stacked vertically (counts per institution, period list
    /// export, renewal opportunities) inside one ScrollViewer.
    /// </summary>
    private TabItem SertifikaSekmesi()
    {
        // Header columns "*,90,90,90,90". The four fixed 90px count columns line up with the rows
        // below only if SertifikaSatiriSablonu lays out the same widths, so change both together.
        var basliklar = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,90,90,90,90"),
            Children =
            {
                SutunBasligi("Kurum", 0),
                SutunBasligi("Bekliyor", 1, HorizontalAlignment.Right),
                SutunBasligi("Tamam", 2, HorizontalAlignment.Right),
                SutunBasligi("Basıldı", 3, HorizontalAlignment.Right),
                SutunBasligi("Teslim", 4, HorizontalAlignment.Right)
            }
        };

        var kurumaGore = new Border
        {
            Classes = { "panel" },
            VerticalAlignment = VerticalAlignment.Top,
            MaxWidth = 860,
            HorizontalAlignment = HorizontalAlignment.Left,
            Child = new StackPanel
            {
                Spacing = 10,
                Children =
                {
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 8,
                        Children =
                        {
                            new TextBlock { Classes = { "bolum" }, Text = "SERTİFİKALANDIRAN KURUMA GÖRE BELGELER", VerticalAlignment = VerticalAlignment.Center },
                            CsvDugmesi("SertifikaCsvCommand")
                        }
                    },
                    basliklar,
                    new ItemsControl
                    {
                        [!ItemsControl.ItemsSourceProperty] = new Binding("Sertifikalar"),
                        ItemTemplate = new FuncDataTemplate<SertifikaSatiri>(SertifikaSatiriSablonu)
                    }
                }
            }
        };

        // Institution choices come from KurumSecenekleri and the choice goes to SecilenListeKurum;
        // KurumSablonu renders each KurumDto item.
        var kurumSecici = new ComboBox
        {
            [!ComboBox.ItemsSourceProperty] = new Binding("KurumSecenekleri"),
            [!ComboBox.SelectedItemProperty] = new Binding("SecilenListeKurum"),
            PlaceholderText = "Sertifikalandıran kurum",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 0, 8, 0),
            ItemTemplate = new FuncDataTemplate<KurumDto>(KurumSablonu)
        };
        Grid.SetColumn(kurumSecici, 0);

        // The status choices are assigned once from the static RaporlarViewModel.ListeDurumlari
        // instead of bound. With no ItemTemplate, each item is shown by its ToString text.
        var durumSecici = new ComboBox
        {
            ItemsSource = RaporlarViewModel.ListeDurumlari,
            [!ComboBox.SelectedItemProperty] = new Binding("SecilenListeDurum"),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 0, 8, 0)
        };
        Grid.SetColumn(durumSecici, 1);

        // Runs KurumListesiCsvCommand; the two combos above only set the values that command works
        // with.
        var indir = new Button
        {
            Classes = { "accent" },
            Content = "⬇ Listeyi indir",
            [!Button.CommandProperty] = new Binding("KurumListesiCsvCommand")
        };
        Grid.SetColumn(indir, 2);

        // The selector row uses "*,170,Auto": the institution combo takes the spare width, the
        // status combo is fixed at 170 and the button keeps its natural size. The columns were set
        // on each control above.
        var donemListesi = new Border
        {
            Classes = { "panel" },
            MaxWidth = 860,
            HorizontalAlignment = HorizontalAlignment.Left,
            Child = new StackPanel
            {
                Spacing = 10,
                Children =
                {
                    new TextBlock { Classes = { "bolum" }, Text = "KURUMA GÖNDERİLECEK DÖNEM LİSTESİ" },
                    new TextBlock
                    {
                        Text = "Seçilen kurumun kayıtlarını (ad, TC, eğitim, tarih, durum) Excel uyumlu CSV olarak dışa aktarır. Üstteki tarih aralığı uygulanır.",
                        FontSize = 11,
                        [!TextBlock.ForegroundProperty] = SolukMetin(),
                        TextWrapping = TextWrapping.Wrap
                    },
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,170,Auto"),
                        Children = { kurumSecici, durumSecici, indir }
                    }
                }
            }
        };

        // Title and explanation for the renewal panel, in the star column of the header grid.
        var yenilemeBaslik = new StackPanel
        {
            Spacing = 2,
            Children =
            {
                new TextBlock { Classes = { "bolum" }, Text = "YENİLEME FIRSATLARI" },
                new TextBlock
                {
                    Text = "Geçerliliği dolan veya dolmak üzere olan belgeler — arayıp yenileme satışı yapılabilecek öğrenciler.",
                    FontSize = 11,
                    [!TextBlock.ForegroundProperty] = SolukMetin(),
                    TextWrapping = TextWrapping.Wrap
                }
            }
        };
        // Column 0 of the "*,180,Auto" header grid.
        Grid.SetColumn(yenilemeBaslik, 0);

        // The window choices are a static list, the same as the status combo. Only
        // SecilenYenilemePencere follows the view model.
        var pencereSecici = new ComboBox
        {
            ItemsSource = RaporlarViewModel.YenilemePencereleri,
            [!ComboBox.SelectedItemProperty] = new Binding("SecilenYenilemePencere"),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 8, 0)
        };
        // The 180px middle column.
        Grid.SetColumn(pencereSecici, 1);

        // This CSV button is built inline rather than through CsvDugmesi, so it keeps the default
        // button size and shows "⬇ CSV" instead of "CSV".
        var yenilemeCsv = new Button
        {
            Content = "⬇ CSV",
            [!Button.CommandProperty] = new Binding("YenilemeCsvCommand"),
            VerticalAlignment = VerticalAlignment.Center
        };
        // Auto column, so the button keeps its natural width.
        Grid.SetColumn(yenilemeCsv, 2);

        // Unlike the other two panels, this one has no MaxWidth and no left alignment, so it
        // stretches across the full tab width.
        var yenileme = new Border
        {
            Classes = { "panel" },
            Child = new StackPanel
            {
                Spacing = 10,
                Children =
                {
                    new Grid
                    {
                        // The header row's columns match the three controls placed in columns 0, 1
                        // and 2 above.
                        ColumnDefinitions = new ColumnDefinitions("*,180,Auto"),
                        Children = { yenilemeBaslik, pencereSecici, yenilemeCsv }
                    },
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,150,*,140,130"),
                        Margin = new Thickness(4, 0, 4, 0),
                        Children =
                        {
                            SutunBasligi("Öğrenci", 0),
                            SutunBasligi("Telefon", 1),
                            SutunBasligi("Eğitim / Belge", 2),
                            SutunBasligi("Geçerlilik", 3, HorizontalAlignment.Right),
                            SutunBasligi("Durum", 4, HorizontalAlignment.Right)
                        }
                    },
                    // Rows beyond the capped height scroll inside the panel.
                    new ScrollViewer
                    {
                        MaxHeight = 320,
                        Content = new ItemsControl
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Yenilemeler"),
                            ItemTemplate = new FuncDataTemplate<YenilemeFirsatiDto>(YenilemeFirsatiSablonu)
                        }
                    }
                }
            }
        };

        // The tab's visibility follows SertifikaGorunur.
        return new TabItem
        {
            Header = "Sertifikalar",
            [!Visual.IsVisibleProperty] = new Binding("SertifikaGorunur"),
            // The three panels can be taller than the page, so the tab scrolls as a whole and the
            // renewal list's last rows can still be brought into view.
            Content = new ScrollViewer
            {
                Content = new StackPanel
                {
                    Spacing = 14,
                    Margin = new Thickness(0, 10, 0, 0),
                    Children = { kurumaGore, donemListesi, yenileme }
                }
            }
        };
    }

    /// <summary>
    /// Builds one income summary card: a coloured 42px tile with the shared icon and, next to it,
    /// an amount bound to the path in yol above a faded caption. renk is a packed ARGB uint handed
    /// straight to ImmutableSolidColorBrush, so each card gets its own fixed brush rather than a
    /// theme resource.
    /// </summary>
    private static Border GelirKarti(uint renk, string yol, string aciklama)
    {
        return new Border
        {
            Classes = { "kart" },
            MinWidth = 215,
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 14,
                Children =
                {
                    new Border
                    {
                        // The icon is white on the coloured tile; CornerRadius 11 on a 42px square
                        // gives rounded corners rather than a circle.
                        Width = 42,
                        Height = 42,
                        CornerRadius = new CornerRadius(11),
                        Background = new ImmutableSolidColorBrush(renk),
                        VerticalAlignment = VerticalAlignment.Center,
                        Child = new PathIcon
                        {
                            Width = 19,
                            Height = 19,
                            Foreground = Brushes.White,
                            [!PathIcon.DataProperty] = new Binding { Source = CuzdanIkonu, Converter = GeometriDonusturucu.Ornek }
                        }
                    },
                    new StackPanel
                    {
                        VerticalAlignment = VerticalAlignment.Center,
                        Children =
                        {
                            new TextBlock
                            {
                                // N0 rounds to whole units with group separators from the current
                                // culture. For example, 12345.6 shows as "12,346 ₺" under an
                                // English culture and "12.346 ₺" under Turkish. FallbackValue "0"
                                // is shown when the path cannot be resolved, for example before
                                // Gelir is set.
                                [!TextBlock.TextProperty] = new Binding(yol) { FallbackValue = "0", StringFormat = "{0:N0} ₺" },
                                FontSize = 24,
                                FontWeight = FontWeight.Bold
                            },
                            new TextBlock
                            {
                                Text = aciklama,
                                FontSize = 12,
                                [!TextBlock.ForegroundProperty] = SolukMetin()
                            }
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// Small CSV button for panel headers; komut is the name of a command property on the
    /// DataContext. Because it binds Button.Command, the button also follows that command's
    /// CanExecute state.
    /// </summary>
    private static Button CsvDugmesi(string komut)
    {
        return new Button
        {
            Content = "CSV",
            [!Button.CommandProperty] = new Binding(komut),
            FontSize = 10.5,
            Padding = new Thickness(7, 2, 7, 2)
        };
    }

    /// <summary>
    /// Column header text placed in the given grid column, so callers only add it to Children. The
    /// default Stretch alignment suits text columns; numeric columns pass Right so headers sit over
    /// right-aligned values.
    /// </summary>
    private static TextBlock SutunBasligi(string metin, int sutun, HorizontalAlignment hizalama = HorizontalAlignment.Stretch)
    {
        var blok = new TextBlock
        {
            Text = metin,
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = hizalama,
            [!TextBlock.ForegroundProperty] = SolukMetin()
        };
        // Sets the attached column before returning; without this every header would stack in
        // column 0.
        Grid.SetColumn(blok, sutun);
        return blok;
    }

    /// <summary>
    /// Returns a new DynamicResourceExtension on each call, so every caller gets its own binding to
    /// the SolukMetinFirca resource, resolved at runtime from the resource tree.
    /// </summary>
    private static IBinding SolukMetin() => new DynamicResourceExtension("SolukMetinFirca");
}
