/*
 * Builds the student screen's whole control tree in code and binds every interactive part to the
 * data context that the view inherits. A fixed-width list column on the left handles search and
 * selection. The right column shows one of two things, chosen by whether Secilen is null: an
 * empty-state hint, or a scrolling detail area. That detail area holds the student card, the
 * enrollment list and, once SecilenKayit is set, the instalment, payment, collection, extra-info,
 * certificate, merge and cancel panels. Each panel is built as a local and then placed into the
 * tree exactly once, because a control can have only one parent.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Markup.Xaml.MarkupExtensions;
using ObsaRel.Desktop.ViewModels.Kayit;
using ObsaRel.Shared.Kayit;

namespace ObsaRel.Desktop.Views.Kayit;

public partial class OgrencilerView : UserControl
{
    /// <summary>
    /// Creates every control, assigns the finished tree to root.Content, and then gives root its
    /// own name scope. It never sets a DataContext, so all bindings stay inactive until root gets
    /// one and then resolve against that object. Being private and static, it can be called only
    /// from OgrencilerView's own partial code, which passes the instance to fill.
    /// </summary>
    private static void PopulateLayout(OgrencilerView root)
    {
        // Bindings name the view model's own members; a dotted path ("Secilen.AdSoyad") binds to a
        // member of the selected object and follows changes at each step.

        static DynamicResourceExtension Resource(string key) => new DynamicResourceExtension(key);

        // Item templates are built lazily through a delegate, so a template's controls are
        // created only when a list actually shows an item of that type.
        static FuncDataTemplate Template(Type dataType, Func<Control> build) =>
            new FuncDataTemplate(dataType, (_, _) => build());

        // Left column of the content grid, which is fixed at 360 px. Its rows Auto,*,Auto keep the
        // search bar and the status line at their natural height, and the list takes all the
        // height left between them.
        var ogrenciListesi = new Border
        {
            [Grid.ColumnProperty] = 0,
            Classes = { "panel" },
            Padding = new Thickness(12),
            Margin = new Thickness(0, 0, 14, 0),
            Child = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*,Auto"),
                Children =
                {
                    new Grid
                    {
                        // Search bar: the text box stretches in the * column and the button keeps
                        // its own width in the Auto column.
                        [Grid.RowProperty] = 0,
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Margin = new Thickness(0, 0, 0, 10),
                        Children =
                        {
                            new TextBox
                            {
                                // The text box binds to Arama with Avalonia's default two-way mode
                                // for TextBox.Text, so typing writes to Arama. The search itself
                                // runs through AraCommand. Because that button has IsDefault set,
                                // pressing Enter in the window also invokes it.
                                [Grid.ColumnProperty] = 0,
                                Watermark = "Ad veya telefon ara...",
                                [!TextBox.TextProperty] = new Binding("Arama")
                            },
                            new Button
                            {
                                [Grid.ColumnProperty] = 1,
                                Content = "Ara",
                                [!Button.CommandProperty] = new Binding("AraCommand"),
                                IsDefault = true,
                                Margin = new Thickness(6, 0, 0, 0)
                            }
                        }
                    },
                    new ListBox
                    {
                        [Grid.RowProperty] = 1,
                        [!ItemsControl.ItemsSourceProperty] = new Binding("Liste"),
                        [!SelectingItemsControl.SelectedItemProperty] = new Binding("Secilen"),
                        Background = Brushes.Transparent,
                        BorderThickness = new Thickness(0),
                        Padding = new Thickness(0),
                        ItemTemplate = Template(typeof(OgrenciDto), Sablonlar.OgrenciSatiri)
                    },
                    new TextBlock
                    {
                        [Grid.RowProperty] = 2,
                        [!TextBlock.TextProperty] = new Binding("Durum"),
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(2, 8, 0, 0),
                        FontSize = 12,
                        [!TextBlock.ForegroundProperty] = Resource("SolukMetinFirca")
                    }
                }
            }
        };

        // Empty-state hint. It sits in the same grid column as ogrenciDetayi, and the two use
        // opposite converters on Secilen (IsNull here, IsNotNull there). So exactly one of them is
        // visible at any time: a null selection shows this hint, and a non-null one shows the
        // details.
        var secimYok = new StackPanel
        {
            [Grid.ColumnProperty] = 1,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Spacing = 8,
            [!Visual.IsVisibleProperty] = new Binding("Secilen")
            {
                Converter = ObjectConverters.IsNull
            },
            Children =
            {
                new TextBlock
                {
                    // These three lines carry fixed text. Only the last one's brush comes from a
                    // dynamic resource, so Secilen, through the visibility binding above, is the
                    // only data this placeholder reads.
                    Text = "🎓",
                    FontSize = 34,
                    HorizontalAlignment = HorizontalAlignment.Center
                },
                new TextBlock
                {
                    Text = "Bir öğrenci seçin",
                    FontSize = 16,
                    FontWeight = FontWeight.SemiBold,
                    HorizontalAlignment = HorizontalAlignment.Center
                },
                new TextBlock
                {
                    Text = "Kayıtlar, taksit planı ve tahsilat işlemleri burada görünecek.",
                    FontSize = 12.5,
                    [!TextBlock.ForegroundProperty] = Resource("SolukMetinFirca"),
                    HorizontalAlignment = HorizontalAlignment.Center
                }
            }
        };

        // Student card. It needs no Grid.Column because it sits inside ogrenciDetayi's StackPanel.
        // Its text comes through Secilen.* paths, and the edit row below binds to separate
        // top-level properties.
        var ogrenciKarti = new Border
        {
            Classes = { "panel" },
            Child = new StackPanel
            {
                Spacing = 12,
                Children =
                {
                    new Grid
                    {
                        // Header layout: avatar in the first Auto column, name and contact lines
                        // in the * column, and the remaining-balance block pushed right in the
                        // last Auto column.
                        ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                        Children =
                        {
                            new Border
                            {
                                // The avatar is 52 by 52 with a corner radius of 26, which is half
                                // of each side, so the border draws as a circle. Its text is
                                // Secilen.AdSoyad passed through BasHarfDonusturucu.Ornek. When
                                // Secilen is null the path cannot resolve, and the fallback ""
                                // leaves the circle empty.
                                [Grid.ColumnProperty] = 0,
                                Width = 52,
                                Height = 52,
                                CornerRadius = new CornerRadius(26),
                                [!Border.BackgroundProperty] = Resource("VurguFirca"),
                                Child = new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Binding("Secilen.AdSoyad")
                                    {
                                        FallbackValue = "",
                                        Converter = BasHarfDonusturucu.Ornek
                                    },
                                    FontWeight = FontWeight.Bold,
                                    FontSize = 21,
                                    Foreground = Brushes.White,
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    VerticalAlignment = VerticalAlignment.Center
                                }
                            },
                            new StackPanel
                            {
                                [Grid.ColumnProperty] = 1,
                                Margin = new Thickness(14, 0, 14, 0),
                                VerticalAlignment = VerticalAlignment.Center,
                                Spacing = 3,
                                Children =
                                {
                                    new TextBlock
                                    {
                                        // Each Secilen.* text binding sets FallbackValue to "".
                                        // When no student is selected the path breaks at Secilen,
                                        // and the fallback shows an empty string instead of the
                                        // binding's unset value.
                                        [!TextBlock.TextProperty] = new Binding("Secilen.AdSoyad")
                                        {
                                            FallbackValue = ""
                                        },
                                        FontSize = 19,
                                        FontWeight = FontWeight.Bold
                                    },
                                    new StackPanel
                                    {
                                        Orientation = Orientation.Horizontal,
                                        Spacing = 14,
                                        Children =
                                        {
                                            new TextBlock
                                            {
                                                // Phone, e-mail and enrollment count share one
                                                // horizontal row with 14 px spacing. The e-mail
                                                // block is hidden by an IsNotNull test on
                                                // Secilen.Eposta, with fallback "False" when Secilen
                                                // is null. A non-null but empty address still counts
                                                // as present and keeps the block visible.
                                                // KayitSayisi is formatted with "{0} kayıt", so a
                                                // value of 3 renders as "3 kayıt".
                                                [!TextBlock.TextProperty] = new Binding("Secilen.Telefon")
                                                {
                                                    FallbackValue = ""
                                                },
                                                FontSize = 12.5,
                                                [!TextBlock.ForegroundProperty] = Resource("SolukMetinFirca")
                                            },
                                            new TextBlock
                                            {
                                                [!TextBlock.TextProperty] = new Binding("Secilen.Eposta")
                                                {
                                                    FallbackValue = ""
                                                },
                                                FontSize = 12.5,
                                                [!TextBlock.ForegroundProperty] = Resource("SolukMetinFirca"),
                                                [!Visual.IsVisibleProperty] = new Binding("Secilen.Eposta")
                                                {
                                                    FallbackValue = "False",
                                                    Converter = ObjectConverters.IsNotNull
                                                }
                                            },
                                            new TextBlock
                                            {
                                                [!TextBlock.TextProperty] = new Binding("Secilen.KayitSayisi")
                                                {
                                                    StringFormat = "{0} kayıt",
                                                    FallbackValue = ""
                                                },
                                                FontSize = 12.5,
                                                [!TextBlock.ForegroundProperty] = Resource("SolukMetinFirca")
                                            }
                                        }
                                    }
                                }
                            },
                            new StackPanel
                            {
                                [Grid.ColumnProperty] = 2,
                                VerticalAlignment = VerticalAlignment.Center,
                                HorizontalAlignment = HorizontalAlignment.Right,
                                Children =
                                {
                                    new TextBlock
                                    {
                                        // BakiyeBorc uses the "{0:N2} ₺" format: two decimals with
                                        // group separators from the current culture. For example,
                                        // 1234.5 becomes "1,234.50 ₺" under en-US and "1.234,50 ₺"
                                        // under tr-TR.
                                        Classes = { "bolum" },
                                        Text = "TOPLAM KALAN",
                                        HorizontalAlignment = HorizontalAlignment.Right
                                    },
                                    new TextBlock
                                    {
                                        [!TextBlock.TextProperty] = new Binding("Secilen.BakiyeBorc")
                                        {
                                            StringFormat = "{0:N2} ₺",
                                            FallbackValue = ""
                                        },
                                        FontSize = 23,
                                        FontWeight = FontWeight.Bold,
                                        Foreground = new ImmutableSolidColorBrush(0xFFD97706),
                                        HorizontalAlignment = HorizontalAlignment.Right
                                    }
                                }
                            }
                        }
                    },
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,*,*,*,Auto"),
                        [!Visual.IsVisibleProperty] = new Binding("DuzenleGorunur"),
                        Children =
                        {
                            new TextBox
                            {
                                // The edit row appears when DuzenleGorunur is true. Its boxes bind
                                // to AdSoyad, Telefon, TcNo and Eposta on the data context itself,
                                // not on Secilen, so typing here does not change the displayed
                                // card until OgrenciKaydetCommand and the view model act on it.
                                // The margins 4 and 4 on facing sides give 8 px between boxes, and
                                // the last box's right margin of 8 leaves the same gap before the
                                // button.
                                [Grid.ColumnProperty] = 0,
                                Watermark = "Ad soyad",
                                [!TextBox.TextProperty] = new Binding("AdSoyad"),
                                Margin = new Thickness(0, 0, 4, 0)
                            },
                            new TextBox
                            {
                                [Grid.ColumnProperty] = 1,
                                Watermark = "Telefon",
                                [!TextBox.TextProperty] = new Binding("Telefon"),
                                Margin = new Thickness(4, 0, 4, 0)
                            },
                            new TextBox
                            {
                                [Grid.ColumnProperty] = 2,
                                Watermark = "TC no",
                                [!TextBox.TextProperty] = new Binding("TcNo"),
                                Margin = new Thickness(4, 0, 4, 0)
                            },
                            new TextBox
                            {
                                [Grid.ColumnProperty] = 3,
                                Watermark = "E-posta",
                                [!TextBox.TextProperty] = new Binding("Eposta"),
                                Margin = new Thickness(4, 0, 8, 0)
                            },
                            new Button
                            {
                                [Grid.ColumnProperty] = 4,
                                Content = "Kaydet",
                                [!Button.CommandProperty] = new Binding("OgrenciKaydetCommand"),
                                FontSize = 12
                            }
                        }
                    }
                }
            }
        };

        // Enrollment list. Its SelectedItem drives SecilenKayit, which in turn shows or hides the
        // whole kayitDetayi block below. MaxHeight 170 matters because this list sits inside the
        // outer ScrollViewer, which measures with unlimited height. Without the limit, the list
        // would grow to fit every item and its own scrolling would never engage.
        var kayitlarPaneli = new Border
        {
            Classes = { "panel" },
            Child = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    new TextBlock { Classes = { "bolum" }, Text = "KAYITLAR" },
                    new ListBox
                    {
                        [!ItemsControl.ItemsSourceProperty] = new Binding("Kayitlar"),
                        [!SelectingItemsControl.SelectedItemProperty] = new Binding("SecilenKayit"),
                        Background = Brushes.Transparent,
                        BorderThickness = new Thickness(0),
                        Padding = new Thickness(0),
                        MaxHeight = 170,
                        ItemTemplate = Template(typeof(KayitOzetDto), Sablonlar.KayitOzetSatiri)
                    }
                }
            }
        };

        // Instalment list, capped at 230 px for the same reason as the enrollment list. Its
        // selection goes to SecilenTaksit.
        var taksitPaneli = new Border
        {
            Classes = { "panel" },
            Child = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    new TextBlock { Classes = { "bolum" }, Text = "TAKSİT PLANI" },
                    new ListBox
                    {
                        [!ItemsControl.ItemsSourceProperty] = new Binding("Taksitler"),
                        [!SelectingItemsControl.SelectedItemProperty] = new Binding("SecilenTaksit"),
                        Background = Brushes.Transparent,
                        BorderThickness = new Thickness(0),
                        Padding = new Thickness(0),
                        MaxHeight = 230,
                        ItemTemplate = Template(typeof(TaksitDto), Sablonlar.TaksitSatiri)
                    },
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 8,
                        [!Visual.IsVisibleProperty] = new Binding("TahsilatGorunur"),
                        Children =
                        {
                            new DatePicker
                            {
                                // The promise-date row shares the TahsilatGorunur flag with
                                // tahsilatPaneli, so it appears and disappears together with the
                                // collection form. The picked date goes to SozTarihi, and
                                // SozKaydetCommand acts on it.
                                [!DatePicker.SelectedDateProperty] = new Binding("SozTarihi")
                            },
                            new Button
                            {
                                Content = "Söz kaydet",
                                [!Button.CommandProperty] = new Binding("SozKaydetCommand"),
                                FontSize = 12
                            }
                        }
                    }
                }
            }
        };

        // Payment history is read-only: an ItemsControl has no selection and no built-in
        // scrolling. That is why it is wrapped in its own ScrollViewer with MaxHeight 200, which
        // bounds it inside the outer scrolling detail area.
        var odemeGecmisiPaneli = new Border
        {
            Classes = { "panel" },
            Child = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    new TextBlock { Classes = { "bolum" }, Text = "ÖDEME GEÇMİŞİ" },
                    new ScrollViewer
                    {
                        MaxHeight = 200,
                        Content = new ItemsControl
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Odemeler"),
                            ItemTemplate = Template(typeof(OdemeKaydiDto), Sablonlar.OdemeKaydiSatiri)
                        }
                    }
                }
            }
        };

        // Collection form, shown only while TahsilatGorunur is true. Amount, method and receipt
        // number are bound individually, and TahsilatYapCommand reads them from the view model.
        var tahsilatPaneli = new Border
        {
            Classes = { "panel" },
            [!Visual.IsVisibleProperty] = new Binding("TahsilatGorunur"),
            Child = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    new TextBlock { Classes = { "bolum" }, Text = "TAHSİLAT" },
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,*"),
                        Children =
                        {
                            new TextBox
                            {
                                // Amount and method split the row into two equal columns. The
                                // facing margins of 3 and 3 give a 6 px gap. The method list is
                                // the static OgrencilerViewModel.Yontemler, and the chosen
                                // YontemSecenek goes to SecilenYontem.
                                [Grid.ColumnProperty] = 0,
                                Watermark = "Tutar (₺)",
                                [!TextBox.TextProperty] = new Binding("TahsilatTutar"),
                                Margin = new Thickness(0, 0, 3, 0)
                            },
                            new ComboBox
                            {
                                [Grid.ColumnProperty] = 1,
                                ItemsSource = OgrencilerViewModel.Yontemler,
                                [!SelectingItemsControl.SelectedItemProperty] = new Binding("SecilenYontem"),
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                Margin = new Thickness(3, 0, 0, 0),
                                ItemTemplate = Template(typeof(YontemSecenek), Sablonlar.YontemSatiri)
                            }
                        }
                    },
                    new TextBox
                    {
                        Watermark = "Makbuz no (boşsa otomatik üretilir)",
                        [!TextBox.TextProperty] = new Binding("MakbuzNo")
                    },
                    new Button
                    {
                        Classes = { "accent" },
                        Content = "Tahsilatı kaydet",
                        [!Button.CommandProperty] = new Binding("TahsilatYapCommand"),
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        HorizontalContentAlignment = HorizontalAlignment.Center
                    },
                    new TextBlock
                    {
                        Text = "Taksit seçmezseniz en eski açık taksitten düşülür. Makbuz numarası boş bırakılırsa kurum ön ekiyle sıradaki numara verilir.",
                        FontSize = 10.5,
                        [!TextBlock.ForegroundProperty] = Resource("SolukMetinFirca"),
                        TextWrapping = TextWrapping.Wrap
                    }
                }
            }
        };

        // Extra-info panel, shown only while EkBilgiVar is true. OzelAlanlarPanel gets EkBilgiler
        // as its own DataContext, so its internal bindings resolve against that object rather than
        // the screen's view model. The save button below still binds to EkBilgiKaydetCommand on
        // the outer context.
        var ekBilgilerPaneli = new Border
        {
            Classes = { "panel" },
            [!Visual.IsVisibleProperty] = new Binding("EkBilgiVar"),
            Child = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    new TextBlock { Classes = { "bolum" }, Text = "EK BİLGİLER" },
                    new OzelAlanlarPanel
                    {
                        [!StyledElement.DataContextProperty] = new Binding("EkBilgiler")
                    },
                    new Button
                    {
                        Classes = { "accent" },
                        Content = "Ek bilgileri kaydet",
                        [!Button.CommandProperty] = new Binding("EkBilgiKaydetCommand"),
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        HorizontalContentAlignment = HorizontalAlignment.Center
                    }
                }
            }
        };

        // Certificate panel, shown only while SertifikaGorunur is true. It has two independent
        // actions: SertifikaGuncelleCommand for the status picked in the combo box, and
        // BelgeKaydetCommand for the document fields below the top border line.
        var sertifikaPaneli = new Border
        {
            Classes = { "panel" },
            [!Visual.IsVisibleProperty] = new Binding("SertifikaGorunur"),
            Child = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    new TextBlock { Classes = { "bolum" }, Text = "SERTİFİKA DURUMU" },
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Children =
                        {
                            new ComboBox
                            {
                                // The option list is a static member of the view model and its
                                // template a static member of this view (Sablonlar), so both are
                                // shared by every instance of the view.
                                [Grid.ColumnProperty] = 0,
                                ItemsSource = OgrencilerViewModel.SertifikaSecenekleri,
                                [!SelectingItemsControl.SelectedItemProperty] = new Binding("SecilenSertifika"),
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                ItemTemplate = Template(typeof(SertifikaSecenek), Sablonlar.SertifikaDurumSatiri)
                            },
                            new Button
                            {
                                [Grid.ColumnProperty] = 1,
                                Content = "Güncelle",
                                [!Button.CommandProperty] = new Binding("SertifikaGuncelleCommand"),
                                Margin = new Thickness(8, 0, 0, 0)
                            }
                        }
                    },
                    new Border
                    {
                        [!Border.BorderBrushProperty] = Resource("KenarFirca"),
                        BorderThickness = new Thickness(0, 1, 0, 0),
                        Padding = new Thickness(0, 8, 0, 0),
                        Margin = new Thickness(0, 2, 0, 0),
                        Child = new StackPanel
                        {
                            Spacing = 6,
                            Children =
                            {
                                new TextBlock { Classes = { "bolum" }, Text = "BELGE KÜNYESİ" },
                                new TextBox
                                {
                                    Watermark = "Belge numarası",
                                    [!TextBox.TextProperty] = new Binding("BelgeNo")
                                },
                                new Grid
                                {
                                    ColumnDefinitions = new ColumnDefinitions("*,*"),
                                    Children =
                                    {
                                        new StackPanel
                                        {
                                            // The issue date and validity date share the row in
                                            // two equal columns. The margins 4 and 4 leave an 8 px
                                            // gap, and each picker stretches to its column's
                                            // width.
                                            [Grid.ColumnProperty] = 0,
                                            Spacing = 2,
                                            Margin = new Thickness(0, 0, 4, 0),
                                            Children =
                                            {
                                                new TextBlock
                                                {
                                                    // Small caption above the picker. It uses the same
                                                    // dynamic SolukMetinFirca brush as the other
                                                    // secondary text, so it follows any change to that
                                                    // resource.
                                                    Text = "Veriliş",
                                                    FontSize = 10.5,
                                                    [!TextBlock.ForegroundProperty] = Resource("SolukMetinFirca")
                                                },
                                                new DatePicker
                                                {
                                                    [!DatePicker.SelectedDateProperty] = new Binding("BelgeVerilis"),
                                                    HorizontalAlignment = HorizontalAlignment.Stretch
                                                }
                                            }
                                        },
                                        new StackPanel
                                        {
                                            [Grid.ColumnProperty] = 1,
                                            Spacing = 2,
                                            Margin = new Thickness(4, 0, 0, 0),
                                            Children =
                                            {
                                                new TextBlock
                                                {
                                                    // The validity picker binds to BelgeGecerlilik
                                                    // independently of BelgeVerilis. This layout does
                                                    // not relate the two dates to each other.
                                                    Text = "Geçerlilik sonu",
                                                    FontSize = 10.5,
                                                    [!TextBlock.ForegroundProperty] = Resource("SolukMetinFirca")
                                                },
                                                new DatePicker
                                                {
                                                    [!DatePicker.SelectedDateProperty] = new Binding("BelgeGecerlilik"),
                                                    HorizontalAlignment = HorizontalAlignment.Stretch
                                                }
                                            }
                                        }
                                    }
                                },
                                new Button
                                {
                                    Classes = { "accent" },
                                    Content = "Belgeyi işle",
                                    [!Button.CommandProperty] = new Binding("BelgeKaydetCommand"),
                                    HorizontalAlignment = HorizontalAlignment.Stretch,
                                    HorizontalContentAlignment = HorizontalAlignment.Center
                                },
                                new TextBlock
                                {
                                    Text = "Geçerlilik boş bırakılırsa eğitimin tanımlı süresinden hesaplanır. Süresi dolan belgeler yenileme listesine düşer.",
                                    FontSize = 10.5,
                                    [!TextBlock.ForegroundProperty] = Resource("SolukMetinFirca"),
                                    TextWrapping = TextWrapping.Wrap
                                }
                            }
                        }
                    }
                }
            }
        };

        // Merge panel, visible under the same DuzenleGorunur flag as the card's edit row. It is
        // wrapped in an Expander, which starts collapsed by default, so the combo box and button
        // stay hidden until the user opens it.
        var birlestirPaneli = new Border
        {
            Classes = { "panel" },
            [!Visual.IsVisibleProperty] = new Binding("DuzenleGorunur"),
            BorderBrush = new ImmutableSolidColorBrush(0x66D97706),
            Child = new Expander
            {
                Header = "🔀 Öğrenci birleştir",
                FontSize = 13,
                Padding = new Thickness(0),
                Content = new StackPanel
                {
                    Spacing = 8,
                    Margin = new Thickness(0, 10, 0, 0),
                    Children =
                    {
                        new TextBlock
                        {
                            // The candidate combo box binds to the same Liste collection as the
                            // left-hand list. Its choices are therefore whatever the current
                            // search returned, and the pick goes to Birlestirilecek for
                            // BirlestirCommand.
                            Text = "Seçilen öğrencinin kayıtları BU karta taşınır ve kaydı arşive kaldırılır.",
                            FontSize = 11,
                            TextWrapping = TextWrapping.Wrap,
                            [!TextBlock.ForegroundProperty] = Resource("SolukMetinFirca")
                        },
                        new ComboBox
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Liste"),
                            [!SelectingItemsControl.SelectedItemProperty] = new Binding("Birlestirilecek"),
                            PlaceholderText = "Birleştirilecek (çift) öğrenci",
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            ItemTemplate = Template(typeof(OgrenciDto), Sablonlar.BirlestirmeAdayiSatiri)
                        },
                        new Button
                        {
                            Content = "Bu karta birleştir",
                            [!Button.CommandProperty] = new Binding("BirlestirCommand"),
                            Background = new ImmutableSolidColorBrush(0xFFD97706),
                            Foreground = Brushes.White,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            HorizontalContentAlignment = HorizontalAlignment.Center
                        }
                    }
                }
            }
        };

        // Cancellation panel, shown only while IptalGorunur is true, and also inside an Expander
        // that starts collapsed. Opening it therefore takes an extra click before IptalEtCommand
        // can be reached.
        var iptalPaneli = new Border
        {
            Classes = { "panel" },
            [!Visual.IsVisibleProperty] = new Binding("IptalGorunur"),
            BorderBrush = new ImmutableSolidColorBrush(0x66E5484D),
            Child = new Expander
            {
                Header = "⚠ Kaydı iptal et",
                FontSize = 13,
                Padding = new Thickness(0),
                Content = new StackPanel
                {
                    Spacing = 8,
                    Margin = new Thickness(0, 10, 0, 0),
                    Children =
                    {
                        new TextBox
                        {
                            // Reason, refund and deduction are three separate text bindings:
                            // IptalGerekce, IadeTutar and Kesinti. Any checks on them happen in
                            // the view model, because the layout applies none.
                            Watermark = "Gerekçe (zorunlu)",
                            [!TextBox.TextProperty] = new Binding("IptalGerekce")
                        },
                        new Grid
                        {
                            ColumnDefinitions = new ColumnDefinitions("*,*"),
                            Children =
                            {
                                new TextBox
                                {
                                    // Refund and deduction share a row in equal columns, with 3 px
                                    // margins on the facing sides giving a 6 px gap.
                                    [Grid.ColumnProperty] = 0,
                                    Watermark = "İade tutarı",
                                    [!TextBox.TextProperty] = new Binding("IadeTutar"),
                                    Margin = new Thickness(0, 0, 3, 0)
                                },
                                new TextBox
                                {
                                    [Grid.ColumnProperty] = 1,
                                    Watermark = "Kesinti (boşsa kurum oranı)",
                                    [!TextBox.TextProperty] = new Binding("Kesinti"),
                                    Margin = new Thickness(3, 0, 0, 0)
                                }
                            }
                        },
                        new Button
                        {
                            Content = "İptali onayla",
                            [!Button.CommandProperty] = new Binding("IptalEtCommand"),
                            Background = new ImmutableSolidColorBrush(0xFFE5484D),
                            Foreground = Brushes.White,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            HorizontalContentAlignment = HorizontalAlignment.Center
                        },
                        new TextBlock
                        {
                            Text = "Ödenmemiş taksitler kapatılır; işlem geri alınamaz. Kesinti boş bırakılırsa kurum ayarlarındaki iade kesinti oranı uygulanır.",
                            FontSize = 10.5,
                            [!TextBlock.ForegroundProperty] = Resource("SolukMetinFirca"),
                            TextWrapping = TextWrapping.Wrap
                        }
                    }
                }
            }
        };

        // Busy indicator, placed last in the right detail column. The StackPanel itself is always
        // present there, and only its progress bar is toggled.
        var yukleniyor = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            Children =
            {
                new ProgressBar
                {
                    // An indeterminate bar animates without a value, so Mesgul alone decides
                    // whether any activity is shown.
                    IsIndeterminate = true,
                    Width = 90,
                    [!Visual.IsVisibleProperty] = new Binding("Mesgul")
                }
            }
        };

        // Enrollment detail block. It appears only when SecilenKayit is not null, so a selected
        // student with no selected enrollment shows just the card and the enrollment list. Its two
        // equal columns are separated by margins of 7 and 7, which makes 14 px and matches the
        // vertical spacing.
        var kayitDetayi = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            [!Visual.IsVisibleProperty] = new Binding("SecilenKayit")
            {
                Converter = ObjectConverters.IsNotNull
            },
            Children =
            {
                new StackPanel
                {
                    // The left column stacks instalments above payment history. The right column
                    // holds the action panels in a fixed order, each with its own visibility flag,
                    // so hidden panels collapse and the ones below move up.
                    [Grid.ColumnProperty] = 0,
                    Spacing = 14,
                    Margin = new Thickness(0, 0, 7, 0),
                    Children = { taksitPaneli, odemeGecmisiPaneli }
                },
                new StackPanel
                {
                    [Grid.ColumnProperty] = 1,
                    Spacing = 14,
                    Margin = new Thickness(7, 0, 0, 0),
                    Children =
                    {
                        tahsilatPaneli,
                        ekBilgilerPaneli,
                        sertifikaPaneli,
                        birlestirPaneli,
                        iptalPaneli,
                        yukleniyor
                    }
                }
            }
        };

        // Detail area in the right content column, visible only when Secilen is not null. Its
        // ScrollViewer scrolls the card, the enrollment list and kayitDetayi as one vertical
        // stack.
        var ogrenciDetayi = new ScrollViewer
        {
            [Grid.ColumnProperty] = 1,
            [!Visual.IsVisibleProperty] = new Binding("Secilen")
            {
                Converter = ObjectConverters.IsNotNull
            },
            Content = new StackPanel
            {
                Spacing = 14,
                Children = { ogrenciKarti, kayitlarPaneli, kayitDetayi }
            }
        };

        // Replaces root's content with the page grid: an Auto header row above a * content row.
        // The content row is split into the 360 px list column and a * column where secimYok and
        // ogrenciDetayi overlap.
        root.Content = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            Margin = new Thickness(24, 18, 24, 16),
            Children =
            {
                new StackPanel
                {
                    // Page title and subtitle, styled through the sayfa-baslik and sayfa-alt
                    // classes.
                    [Grid.RowProperty] = 0,
                    Margin = new Thickness(0, 0, 0, 14),
                    Children =
                    {
                        new TextBlock { Classes = { "sayfa-baslik" }, Text = "Öğrenciler" },
                        new TextBlock { Classes = { "sayfa-alt" }, Text = "Öğrenci kartları, kayıtlar, taksit planları ve tahsilat" }
                    }
                },
                new Grid
                {
                    [Grid.RowProperty] = 1,
                    ColumnDefinitions = new ColumnDefinitions("360,*"),
                    Children = { ogrenciListesi, secimYok, ogrenciDetayi }
                }
            }
        };

        // No control built here sets a Name, so this scope stays empty. Giving root its own scope
        // stops name lookups started inside the view from being answered by an enclosing scope.
        var nameScope = new NameScope();
        // Attaches the scope to root, so lookups from root and its descendants search this scope
        // first.
        NameScope.SetNameScope(root, nameScope);
        // Marks the scope as complete, which lets any pending lookups against it finish instead of
        // waiting for more names to be registered.
        nameScope.Complete();
    }
}
