/*
 * Project menu page with a header showing the current project name and three buttons, and the
 * editor `_EditorWithScrollbars` filling the space below. The calculation and action buttons open
 * action sheets. The chosen entry's text is passed as the "Aktion" navigation parameter to the
 * EinAusgabe or TextfileEditor route, while some actions call GuiHelper directly. Closing by
 * button or back button both call CloseProject on the shared GuiHelper.
 */
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
namespace CaldeLor.Vdat.Maui;
public class Projektmenue : ConsolePage
{
  private readonly VerticalStackLayout _Header;
  public Projektmenue()
  {
    // The project name is read once, here in the constructor, so the header label does not follow
    // later changes to CurrentProjektname.
    _Header = new VerticalStackLayout
    {
      HorizontalOptions = LayoutOptions.Center, Children =
      {
      new Label { Text = "Projekt " + VdatMaui.Instance.GuiHelper.CurrentProjektname, TextColor = Colors.Red, FontAttributes = FontAttributes.Bold }.Font(size: 22).CenterHorizontal(),
      new HorizontalStackLayout {HorizontalOptions = LayoutOptions.Center, Spacing=10, Children =
      {
        new Button { Text = "Berechnung" }
          .Padding(5, 5).CenterHorizontal()
          .Invoke(b => b.Clicked += OnButtonBerechnung_ClickedAsync),
        new Button { Text = "Aktion" }
          .Padding(5, 5).CenterHorizontal()
          .Invoke(b => b.Clicked += OnButtonAktion_ClickedAsync),
        new Button { Text = "Projekt schließen" }
          .Padding(5, 5).CenterHorizontal()
          .Invoke(b => b.Clicked += OnButtonProjekt_schliessen_ClickedAsync)
      }
    }
      }
    };

    Content = new VerticalStackLayout {Spacing=5, Children={_Header,_EditorWithScrollbars } };
    }
    protected override void OnSizeAllocated(double width, double height)
    {
      base.OnSizeAllocated(width, height);
      // The editor takes whatever height the header leaves, less 10. For example, a page height of
      // 800 and a header of 60 give the editor 730.
      _EditorWithScrollbars.HeightRequest = height - _Header.Height - 10;
      _EditorWithScrollbars.WidthRequest = width;
    }

    private async void OnButtonBerechnung_ClickedAsync(object sender, EventArgs e)
  {
    string action=await Berechnungsmenue();
    // Both tests are needed: pressing the cancel button returns "Abbruch", and a guard for null or
    // empty also covers a sheet closed without any choice.
    if (!string.IsNullOrEmpty(action)&&!action.Equals("Abbruch"))
    {
      var navigationParameter = new Dictionary<string, object> { { "Aktion", action } };
      // The menu text goes through verbatim, so the target page must match these exact strings.
      await Shell.Current.GoToAsync(nameof(EinAusgabe), navigationParameter);
    }
  }

  private async Task<string> Berechnungsmenue()
  {
    // Passing null as the destruction argument shows no destructive button.
    return await DisplayActionSheet("Berechnung?", "Abbruch", null,
      "Kleinpunktberechnung",
      "Flächenberechnung",
      "Geradenschnitt",
      "Umformung auf Messungslinie",
      "Koordinaten Transformation",
      "Polaraufnahme",
      "Polarabsteckung",
      "Bogenschlag",
      "Schnitt Kreis/Gerade",
      "Polygonzug",
      "Freie Stationierung",
      "Rückwärtsschnitt",
      "Vorwärtsschnitt");
  }
  private async void OnButtonAktion_ClickedAsync(object sender, EventArgs e)
  {
    string action=await Aktionsmenue();
    if (!string.IsNullOrEmpty(action)&&!action.Equals("Abbruch"))
    {switch(action)
      {
        case "Anzeigen freier Punkte":
          VdatMaui.Instance.GuiHelper.AnzeigeFreiePunkte();
          break;
        case "Neustart":
          await VdatMaui.Instance.GuiHelper.NeuStartProjectAsync(true, true);
          break;
        case "Eingaben bearbeiten":
        case "Protokoll anzeigen":
          var navigationParameterText = new Dictionary<string, object> { { "Aktion", action } };
          await Shell.Current.GoToAsync(nameof(TextfileEditor), navigationParameterText);
          break;
        default:
          var navigationParameter = new Dictionary<string, object> { { "Aktion", action } };
          await Shell.Current.GoToAsync(nameof(EinAusgabe), navigationParameter);
          break;
      }
    }
  }

  private async Task<string> Aktionsmenue()
  {
    return await DisplayActionSheet("Aktion?", "Abbruch", null,
      "Neustart",
      "Protokoll anzeigen",
      "Eingaben bearbeiten",
      "Anzeigen freier Punkte",
      "Eingabe von Festpunkten",
      "Anzeigen einzelner Punkte",
      "Löschen von Punkten",
      "Umnummerieren von Punkten",
      "Koordinatenverzeichnis");
  }
  private async void OnButtonProjekt_schliessen_ClickedAsync(object sender, EventArgs e)
  {
    // The project is closed before navigating up one level with "..".
    VdatMaui.Instance.GuiHelper.CloseProject();
    await Shell.Current.GoToAsync("..");
  }
  protected override bool OnBackButtonPressed()
  {
    VdatMaui.Instance.GuiHelper.CloseProject();
    // Returning false lets the normal back navigation proceed after the project is closed.
    return false;
  }
}
