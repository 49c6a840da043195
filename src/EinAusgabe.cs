/*
 * A console-style page that runs one surveying routine chosen by a Shell navigation parameter,
 * shows the routine's name as its title, awaits the routine and then navigates back. The layout
 * stacks a header, the inherited text editor and an input footer. OnSizeAllocated gives the editor
 * whatever height the header and footer leave, and OnAppearing does the dispatch, so Aktion must
 * be set before the page appears.
 */
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace CaldeLor.Vdat.Maui
{
	/// <summary>
	/// Shell fills Aktion from the query parameter of the same name when navigating to this page.
	/// </summary>
	[QueryProperty(nameof(Aktion), nameof(Aktion))]
	public class EinAusgabe : ConsolePage
	{
		private string _Aktion;
		private readonly VerticalStackLayout _Header;
		private readonly VerticalStackLayout _Footer;
		private readonly Label _Titel;

		public string Aktion
		{
			get => _Aktion;
			set
			{
				_Aktion = value;
				OnPropertyChanged(nameof(Aktion));
			}
		}

		public EinAusgabe()
		{
			_Titel = new Label()
				{
					Text = "EinAusgabe",
					TextColor = Colors.Red,
					FontAttributes = FontAttributes.Bold,
				}
				.Font(size: 22)
				.CenterHorizontal();

			_Header = new VerticalStackLayout()
			{
				HorizontalOptions = LayoutOptions.Center,
				Spacing = 10,
				Children =
				{
					_Titel,
					_ZurueckButton.Padding(5, 5).CenterHorizontal(),
				},
			};

			_Footer = new VerticalStackLayout()
			{
				Children =
				{
					new VerticalStackLayout()
					{
						VerticalOptions = LayoutOptions.End,
						Children = { _EntryLabel, _Entry },
					},
				},
			};

			Content = new VerticalStackLayout()
			{
				Spacing = 5,
				Children =
				{
					_Header,
					_EditorWithScrollbars,
					_Footer,
				},
			};

			// An empty default means a page opened without a parameter falls to the default branch
			// and reports that action as unavailable.
			_Aktion = string.Empty;
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			// The extra 10 covers the two 5-unit gaps between the three children of the content
			// stack. For example, a height of 800 with a 90 header and a 70 footer leaves
			// 800-90-70-10 = 630 for the editor.
			_EditorWithScrollbars.HeightRequest = height - _Header.Height - _Footer.Height - 10;
			_EditorWithScrollbars.WidthRequest = width;
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
			
			// The title shows the requested action instead of the placeholder text.
			_Titel.Text = _Aktion;

			// Cases compare exact strings, so spelling, spaces and umlauts in the parameter must
			// match a label exactly.
			switch (_Aktion)
			{
				case "Kleinpunktberechnung":
					await VdatMaui.Instance.GuiHelper.KleinpunktberechnungAsync();
					break;

				case "Flächenberechnung":
					await VdatMaui.Instance.GuiHelper.FlaechenberechnungAsync();
					break;

				case "Geradenschnitt":
					await VdatMaui.Instance.GuiHelper.GeradenschnittAsync();
					break;

				case "Umformung auf Messungslinie":
					await VdatMaui.Instance.GuiHelper.UmformungAufMessungslinieAsync();
					break;

				case "Koordinaten Transformation":
					await VdatMaui.Instance.GuiHelper.KoordinatentransformationAsync();
					break;

				case "Polaraufnahme":
					await VdatMaui.Instance.GuiHelper.PolaraufnahmeAsync();
					break;

				case "Polarabsteckung":
					await VdatMaui.Instance.GuiHelper.PolarabsteckungAsync();
					break;

				case "Bogenschlag":
					await VdatMaui.Instance.GuiHelper.BogenschlagAsync();
					break;

				case "Schnitt Kreis/Gerade":
					await VdatMaui.Instance.GuiHelper.SchnittKreisGeradeAsync();
					break;

				case "Polygonzug":
					await VdatMaui.Instance.GuiHelper.PolygonzugAsync();
					break;

				case "Freie Stationierung":
					await VdatMaui.Instance.GuiHelper.FreieStationierungAsync();
					break;

				case "Rückwärtsschnitt":
					await VdatMaui.Instance.GuiHelper.RueckwaertsschnittAsync();
					break;

				case "Vorwärtsschnitt":
					await VdatMaui.Instance.GuiHelper.VorwaertsschnittAsync();
					break;

				case "Eingabe von Festpunkten":
					await VdatMaui.Instance.GuiHelper.EingabeVonFestpunktenAsync();
					break;

				case "Anzeigen einzelner Punkte":
					await VdatMaui.Instance.GuiHelper.AnzeigenEinzelnerPunkteAsync();
					break;

				case "Löschen von Punkten":
					await VdatMaui.Instance.GuiHelper.LoeschenVonPunktenAsync();
					break;

				case "Umnummerieren von Punkten":
					await VdatMaui.Instance.GuiHelper.UmnummerierenVonPunktenAsync();
					break;

				case "Koordinatenverzeichnis":
					await VdatMaui.Instance.GuiHelper.KoordinatenverzeichnisAsync();
					break;

				default:
					VdatMaui.Instance.ShowMessage($"{_Aktion} nicht verfügbar!");
					break;
			}
			
			// This is reached after the chosen routine completes or the message call returns, and
			// ".." pops this page off the Shell navigation stack.
			await Shell.Current.GoToAsync("..");
		}
	}
}
