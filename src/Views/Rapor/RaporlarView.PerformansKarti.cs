/*
 * Builds the control tree for one staff performance card in the report view: a rounded initials
 * badge, a name line with an optional target-progress row, and four right-hand figures for calls,
 * reached, registrations and revenue. Each call creates a new Border, Grid and children, so cards
 * never share controls. The only shared object is the static converter instance
 * BasHarfDonusturucu.Ornek. None of the bindings names a source, so nothing resolves until the
 * card receives a DataContext. The theme brushes are looked up dynamically once the card joins a
 * tree that holds those resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using System;
using ObsaRel.Desktop.Views.Kayit;

namespace ObsaRel.Desktop.Views.Rapor
{
	public partial class RaporlarView : UserControl
	{
		private partial class Sablonlar
		{
			/// <summary>
			/// Builds one report card per bound staff item; every binding resolves against that
			/// item's DataContext, so the item must expose AdSoyad, KayitHedefi, KayitSayisi,
			/// AramaSayisi, UlasilanSayisi and Ciro.
			/// </summary>
			public static Control PerformansKartiOlustur()
			{
				// The Border sets only spacing. Adding the kart class lets any style selector for
				// that class supply the card's look. The right and bottom margins separate
				// neighbouring cards.
				Border kart = new Border
				{
					Margin = new Thickness(0, 0, 12, 10),
					Padding = new Thickness(16, 12, 16, 12),
				};
				kart.Classes.Add("kart");

				// Column 1 is the only star column, so it takes the leftover width and pushes
				// columns 2 to 5 against the right edge. The Auto columns size to their own
				// content. Each card has its own Grid, so the figure columns of different cards
				// can differ in width.
				Grid izgara = new Grid
				{
					ColumnDefinitions = new ColumnDefinitions
					{
						new ColumnDefinition(GridLength.Auto),
						new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
						new ColumnDefinition(GridLength.Auto),
						new ColumnDefinition(GridLength.Auto),
						new ColumnDefinition(GridLength.Auto),
						new ColumnDefinition(GridLength.Auto),
					},
				};
				kart.Child = izgara;

				// A 40 by 40 box with corner radius 20 renders as a circle.
				Border basHarfCercevesi = new Border
				{
					Width = 40,
					Height = 40,
					CornerRadius = new CornerRadius(20),
					[!Border.BackgroundProperty] = new DynamicResourceExtension("VurguFirca"),
					VerticalAlignment = VerticalAlignment.Center,
				};
				Grid.SetColumn(basHarfCercevesi, 0);
				izgara.Children.Add(basHarfCercevesi);

				// The badge text comes from the same AdSoyad value as the name line, passed through
				// BasHarfDonusturucu.
				TextBlock basHarfMetni = new TextBlock
				{
					[!TextBlock.TextProperty] = new Binding("AdSoyad")
					{
						Converter = BasHarfDonusturucu.Ornek,
					},
					FontWeight = FontWeight.Bold,
					FontSize = 15,
					Foreground = Brushes.White,
					HorizontalAlignment = HorizontalAlignment.Center,
					VerticalAlignment = VerticalAlignment.Center,
				};
				basHarfCercevesi.Child = basHarfMetni;

				// Placed in the star column, so a long name grows into the free space instead of
				// moving the figure columns.
				StackPanel bilgiPaneli = new StackPanel
				{
					Margin = new Thickness(12, 0, 12, 0),
					VerticalAlignment = VerticalAlignment.Center,
					Spacing = 5,
				};
				Grid.SetColumn(bilgiPaneli, 1);
				izgara.Children.Add(bilgiPaneli);

				TextBlock adMetni = new TextBlock
				{
					[!TextBlock.TextProperty] = new Binding("AdSoyad"),
					FontWeight = FontWeight.SemiBold,
					FontSize = 14,
				};
				bilgiPaneli.Children.Add(adMetni);

				// The whole progress row is hidden when KayitHedefi is null, so staff without a target
				// show only the name line.
				StackPanel ilerlemePaneli = new StackPanel
				{
					Orientation = Orientation.Horizontal,
					Spacing = 8,
					[!Visual.IsVisibleProperty] = new Binding("KayitHedefi")
					{
						Converter = ObjectConverters.IsNotNull,
					},
				};
				bilgiPaneli.Children.Add(ilerlemePaneli);

				// Hidden when KayitHedefi is null, but the bar still binds; the fallback maximum of 1
				// keeps Maximum valid if the KayitHedefi binding cannot resolve.
				ProgressBar ilerlemeCubugu = new ProgressBar
				{
					Width = 150,
					Height = 7,
					CornerRadius = new CornerRadius(4),
					Minimum = 0,
					[!ProgressBar.MaximumProperty] = new Binding("KayitHedefi")
					{
						FallbackValue = "1",
					},
					[!ProgressBar.ValueProperty] = new Binding("KayitSayisi"),
					[!ProgressBar.ForegroundProperty] = new DynamicResourceExtension("VurguFirca"),
				};
				ilerlemePaneli.Children.Add(ilerlemeCubugu);

				// Its foreground comes from a dynamic resource, so the text recolours when
				// SolukMetinFirca changes.
				TextBlock ilerlemeMetni = new TextBlock
				{
					FontSize = 10.5,
					VerticalAlignment = VerticalAlignment.Center,
					[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SolukMetinFirca"),
				};
				ilerlemePaneli.Children.Add(ilerlemeMetni);

				// KayitSayisi feeds the bar, this text and the KAYIT column, so one change to it moves
				// all three.
				ilerlemeMetni.Inlines.Add(new Run { [!Run.TextProperty] = new Binding("KayitSayisi") });
				// With KayitSayisi 7 and KayitHedefi 10 the runs read "7 / 10 hedef", and the
				// 150-pixel bar fills 105 pixels.
				ilerlemeMetni.Inlines.Add(new Run { Text = " / " });
				ilerlemeMetni.Inlines.Add(new Run { [!Run.TextProperty] = new Binding("KayitHedefi") });
				ilerlemeMetni.Inlines.Add(new Run { Text = " hedef" });

				// The ARAMA, ULAŞILAN and KAYIT panels repeat one pattern: a bound 17-point bold
				// number over a 9-point spaced caption, with 14 pixels on both sides.
				StackPanel aramaPaneli = new StackPanel
				{
					Margin = new Thickness(14, 0, 14, 0),
					VerticalAlignment = VerticalAlignment.Center,
				};
				Grid.SetColumn(aramaPaneli, 2);
				izgara.Children.Add(aramaPaneli);

				aramaPaneli.Children.Add(new TextBlock
				{
					[!TextBlock.TextProperty] = new Binding("AramaSayisi"),
					FontWeight = FontWeight.Bold,
					FontSize = 17,
					HorizontalAlignment = HorizontalAlignment.Center,
				});
				// The caption is fixed text. Only the number above it is bound.
				aramaPaneli.Children.Add(new TextBlock { Text = "ARAMA", FontSize = 9, LetterSpacing = 1, [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SolukMetinFirca") });

				StackPanel ulasilanPaneli = new StackPanel
				{
					Margin = new Thickness(14, 0, 14, 0),
					VerticalAlignment = VerticalAlignment.Center,
				};
				Grid.SetColumn(ulasilanPaneli, 3);
				izgara.Children.Add(ulasilanPaneli);

				ulasilanPaneli.Children.Add(new TextBlock
				{
					[!TextBlock.TextProperty] = new Binding("UlasilanSayisi"),
					FontWeight = FontWeight.Bold,
					FontSize = 17,
					HorizontalAlignment = HorizontalAlignment.Center,
				});
				ulasilanPaneli.Children.Add(new TextBlock { Text = "ULAŞILAN", FontSize = 9, LetterSpacing = 1, [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SolukMetinFirca") });

				StackPanel kayitPaneli = new StackPanel
				{
					Margin = new Thickness(14, 0, 14, 0),
					VerticalAlignment = VerticalAlignment.Center,
				};
				Grid.SetColumn(kayitPaneli, 4);
				izgara.Children.Add(kayitPaneli);

				// This is a fixed ARGB brush rather than a resource, so the figure keeps its
				// colour when theme brushes change.
				kayitPaneli.Children.Add(new TextBlock
				{
					[!TextBlock.TextProperty] = new Binding("KayitSayisi"),
					FontWeight = FontWeight.Bold,
					FontSize = 17,
					Foreground = new ImmutableSolidColorBrush(0xFF1FA855),
					HorizontalAlignment = HorizontalAlignment.Center,
				});
				kayitPaneli.Children.Add(new TextBlock { Text = "KAYIT", FontSize = 9, LetterSpacing = 1, [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SolukMetinFirca") });

				// The right margin is 0, so the revenue column ends flush with the card's 16-pixel
				// padding.
				StackPanel ciroPaneli = new StackPanel
				{
					Margin = new Thickness(14, 0, 0, 0),
					VerticalAlignment = VerticalAlignment.Center,
				};
				Grid.SetColumn(ciroPaneli, 5);
				izgara.Children.Add(ciroPaneli);

				// N0 applies only when Ciro is a numeric value. It rounds to whole units and adds
				// the current culture's group separators, so 12500.4 shows as "12,500 ₺" under an
				// English culture.
				ciroPaneli.Children.Add(new TextBlock
				{
					[!TextBlock.TextProperty] = new Binding("Ciro")
					{
						StringFormat = "{0:N0} ₺",
					},
					FontWeight = FontWeight.Bold,
					FontSize = 17,
					[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("VurguFirca"),
					HorizontalAlignment = HorizontalAlignment.Right,
				});
				// The caption is right-aligned like the number, so both share the right edge.
				ciroPaneli.Children.Add(new TextBlock { Text = "CİRO", FontSize = 9, LetterSpacing = 1, HorizontalAlignment = HorizontalAlignment.Right, [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SolukMetinFirca") });

				// The caller receives the outer Border, and the whole tree hangs from it.
				return kart;
			}
		}
	}
}
