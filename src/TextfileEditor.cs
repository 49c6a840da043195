/*
 * Shows a text file in a monospace editor above the console area and handles the back button for
 * it. The "Aktion" value arrives as a Shell navigation query parameter. On appearing, that value
 * becomes the title and picks the content: an editable text from ReadAktionenAsync, or read-only
 * text from ReadLstAsync. Any edit sets a change flag. Pressing back while editing with changes
 * asks whether to keep them, saves and restarts the project if so, then navigates up.
 */
using CommunityToolkit.Maui.Markup;
using System.ComponentModel;
using CaldeLor.Vdat.Base;

namespace CaldeLor.Vdat.Maui;

/// <summary>
/// Maps the navigation query parameter "Aktion" onto the Aktion property when the page is opened
/// through Shell.
/// </summary>
[QueryProperty(nameof(Aktion), nameof(Aktion))]
public class TextfileEditor : ConsolePage
{
    private string _Aktion;
    /// <summary>
    /// Set by every TextChanged event and reset after loading, so it records only edits made since
    /// the page appeared.
    /// </summary>
    private bool _EditorChanged;

    private readonly VerticalStackLayout _Header;
    private readonly Editor _TextfileEditor;
    protected readonly ScrollView _TextfileEditorWithScrollbars;
    private readonly Label _Titel;
    public string Aktion { get => _Aktion; set { _Aktion = value; OnPropertyChanged(nameof(Aktion)); } }
    public TextfileEditor()
    {
        _TextfileEditor = new()
        {
            IsReadOnly = false,
            AutoSize = EditorAutoSizeOption.TextChanges,
            FontFamily = "CascadiaMono",
            IsSpellCheckEnabled = false,
            IsTextPredictionEnabled = false
        };
        _TextfileEditorWithScrollbars = new()
        {
            Orientation = ScrollOrientation.Both,
            VerticalScrollBarVisibility = ScrollBarVisibility.Default,
            MinimumHeightRequest = 100,
            MinimumWidthRequest = 100
        };
        _Titel = new Label
        {
            Text = "Editor",
            TextColor = Colors.Red,
            FontAttributes = FontAttributes.Bold
        }.Font(size: 22)
        .CenterHorizontal();
        _Header = new VerticalStackLayout()
        {
            HorizontalOptions = LayoutOptions.Center,
            Spacing = 10,
            Children =
                {
                    _Titel,
                    _ZurueckButton.Padding(5, 5).CenterHorizontal()
                }
        };
        Content = new VerticalStackLayout()
        {
            Spacing = 5,
            Children =
                {
                    _Header,
                    _TextfileEditorWithScrollbars,
                    _EditorWithScrollbars
                }
        };

        _Aktion = string.Empty;

        _TextfileEditorWithScrollbars.Content = _TextfileEditor;
        _TextfileEditor.TextChanged += OnTextfileEditor_TextChanged;
    }
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Splits the height left under the header about one third to two thirds, e.g. height 900
        // and header 60 leave 840, giving 267.2 for the lower area and 554.4 for the text editor.
        _EditorWithScrollbars.HeightRequest = 0.33 * (height - _Header.Height) - 10;
        _TextfileEditorWithScrollbars.HeightRequest = 0.66 * (height - _Header.Height);
        _EditorWithScrollbars.WidthRequest = width;
        _TextfileEditorWithScrollbars.WidthRequest = width;
    }
    private void OnTextfileEditor_TextChanged(object sender, TextChangedEventArgs e)
    {
        _EditorChanged = true;
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _Titel.Text = _Aktion;
        // Any other action string leaves the editor with its previous text and read-only state and
        // only reports that it is unavailable.
        switch (_Aktion)
        {
            case "Eingaben bearbeiten":
                _TextfileEditor.Text = await VdatMaui.Instance.GuiHelper.ReadAktionenAsync();
                _TextfileEditor.IsReadOnly = false;
                break;
            case "Protokoll anzeigen":
                _TextfileEditor.Text = await VdatMaui.Instance.GuiHelper.ReadLstAsync();
                _TextfileEditor.IsReadOnly = true;
                break;
            default:
                VdatMaui.Instance.ShowMessage(_Aktion + " nicht verfügbar!");
                break;
        }
        // Assigning Text raises TextChanged, so the flag must be cleared after loading or every
        // opened file would count as changed.
        _EditorChanged = false;
        await Task.Delay(100);
        _TextfileEditor.Focus();
    }
    protected override bool OnBackButtonPressed()
    {
        if (_Aktion == "Eingaben bearbeiten")
        {
            if (_EditorChanged)
            {
                // OnBackButtonPressed cannot await, so the prompt and save run on the dispatcher
                // while returning true cancels the default back navigation.
                Dispatcher.Dispatch(async () =>
                {
                    if (await VdatMaui.Instance.AscAsync("Änderungen übernehmen"))
                    {
                        await VdatMaui.Instance.GuiHelper.WriteAktionenAsync(_TextfileEditor.Text);
                        await VdatMaui.Instance.GuiHelper.NeuStartProjectAsync(reload: true);
                    }
                    // Runs whether or not the user accepted, so declining discards the edits and
                    // still leaves the page.
                    await Shell.Current.GoToAsync("..");
                });
                return true;
            }
        }
        // Read-only views and unchanged edits fall through to the default back behaviour.
        return false;
    }
}
