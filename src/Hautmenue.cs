/*
 * Builds the main page, with a header of buttons above the editor inherited from ConsolePage.
 * Opening a project first asks for a name in a prompt whose cancel button switches to a file
 * picker. An empty answer opens a folder picker and asks again, starting from the chosen folder. A
 * successful open navigates the Shell to the Projektmenue route, while deleting uses the file
 * picker alone. The remaining buttons navigate to Einstellungen, clear the editor or quit, and all
 * project work is delegated to VdatMaui.Instance.GuiHelper.
 */
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Storage;
using Microsoft.Maui.Storage;

namespace CaldeLor.Vdat.Maui;

public class Hautmenue : ConsolePage
{
    private static readonly string _VdatProjectDir = string.Empty;

    /// <summary>
    /// Kept as a field so OnSizeAllocated can subtract its measured height.
    /// </summary>
    private readonly VerticalStackLayout _Header;

    public Hautmenue()
    {
        _Header = new VerticalStackLayout()
        {
            HorizontalOptions = LayoutOptions.Center,
            Spacing = 10,
            Children =
                {
                    new Label { Text = "Hautmenü", TextColor = Colors.Red, FontAttributes = FontAttributes.Bold }.CenterHorizontal().Font(size: 22),
                    new HorizontalStackLayout
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        Spacing = 10,

                        Children =
                        {
                            new Button { Text = "Projekt öffnen/neu anlegen" }
                            .Invoke(b => b.Clicked += OnButtonProjektoeffnen_ClickedAsync)
                            .CenterHorizontal()
                            .Padding(5, 5),

                            new Button { Text = "Projekt löschen" }
                            .Invoke(b => b.Clicked += OnButtonProjektloeschen_ClickedAsync)
                            .CenterHorizontal()
                            .Padding(5, 5)
                        }
                    },
                    new HorizontalStackLayout
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        Spacing = 10,
                        Children =
                        {
                            new Button { Text = "Einstellungen" }
                            .Invoke(b => b.Clicked += OnButtonEinstellungen_ClickedAsync)
                            .CenterHorizontal()
                            .Padding(5, 5),

                            new Button { Text = "CLS" }
                            .Invoke(b => b.Clicked += OnButtonCLS_Clicked)
                            .CenterHorizontal()
                            .Padding(5, 5),
                        }
                    },
                    new Button { Text = "Programm beenden" }
                    .Invoke(b => b.Clicked += OnButtonProgramm_beenden_Clicked)
                    .CenterHorizontal()
                    .Padding(5, 5)
                }
        };

        Content = new VerticalStackLayout
        {
            Spacing = 5,
            Children =
                {
                    _Header,
                    _EditorWithScrollbars
                }
        };

        // Loaded can fire again whenever the page is attached to the visual tree, so the title is
        // re-read from GuiHelper each time.
        Loaded += Hautmenue_Loaded;
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // This page has no footer, so only the header and a further 10 are subtracted. For
        // example, a 700-high page with a 150-high header leaves 700 - 150 - 10 = 540 for the
        // editor.
        _EditorWithScrollbars.HeightRequest = height - _Header.Height - 10;
        _EditorWithScrollbars.WidthRequest = width;
    }

    private void Hautmenue_Loaded(object? sender, EventArgs e)
    {
        Title = VdatMaui.Instance.GuiHelper.VdatProgInfos.Titel;

        // Hides the inherited entry, which this page does not place in its layout.
        _Entry.IsVisible = false;
    }

    private async void OnButtonProjektoeffnen_ClickedAsync(object? sender, EventArgs e)
    {
        string path = await PickProjektNewFileAsync(VdatMaui.Instance.GuiHelper.LastProjectPath);

        // Short-circuit evaluation means OpenProject runs only for a non-empty path. Navigation
        // happens only when it returns true, so a failed open leaves the user on this page.
        if (!string.IsNullOrEmpty(path) && VdatMaui.Instance.GuiHelper.OpenProject(path))
        {
            await Shell.Current.GoToAsync("Projektmenue");
        }
    }

    private async void OnButtonProjektloeschen_ClickedAsync(object? sender, EventArgs e)
    {
        string path = await PickProjektFileAsync(VdatMaui.Instance.GuiHelper.LastProjectPath);

        // An empty path comes from a cancelled or failed pick, and it skips deletion.
        if (!string.IsNullOrEmpty(path))
        {
            await VdatMaui.Instance.GuiHelper.DeleteProjectAsync(path, true);
        }
    }

    private async void OnButtonEinstellungen_ClickedAsync(object? sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("Einstellungen");
    }

    private void OnButtonCLS_Clicked(object? sender, EventArgs e)
    {
        _Editor.Text = string.Empty;
    }

    private void OnButtonProgramm_beenden_Clicked(object? sender, EventArgs e)
    {
        // The helper is told to quit before the application does. The null-conditional skips the
        // app quit when Application.Current is null.
        VdatMaui.Instance.GuiHelper.Quit();
        Application.Current?.Quit();
    }

    /// <summary>
    /// Loops until it gets a non-empty name or the user leaves. It returns the typed text
    /// unchanged, the full path from the file picker, or an empty string.
    /// </summary>
    private async Task<string> PickProjektNewFileAsync(string path)
    {
        string result;
        while (true)
        {
            // maxLength -1 leaves the length unlimited. initialValue pre-fills the prompt with the
            // last project path, or with the folder chosen on the previous pass.
            result = await DisplayPromptAsync(
                "Eingabe",
                "Projektname?",
                accept: "OK",
                cancel: "Dateiauswahl",
                maxLength: -1,
                keyboard: null,
                initialValue: path);
            // DisplayPromptAsync returns null when its cancel button, labelled Dateiauswahl here,
            // is pressed. In that case the prompt hands over to picking an existing file.
            if (result == null)
            {
                return await PickProjektFileAsync(path);
            }
            // Any non-empty text ends the loop and is returned without further checks.
            if (result != string.Empty)
            {
                break;
            }

            // An empty answer opens a folder picker, and the folder's path becomes the next
            // prompt's initial value. For example, clearing the field and choosing a folder
            // re-prompts with that folder's path.
            FolderPickerResult folderPicker = await FolderPicker.Default.PickAsync();
            if (!folderPicker.IsSuccessful)
            {
                // A cancelled or failed folder pick returns an empty string, which callers treat
                // as nothing chosen.
                return string.Empty;
            }

            path = folderPicker.Folder.Path;
        }

        return result;
    }

    private static async Task<string> PickProjektFileAsync(string path)
    {
        // A null result becomes an empty string, the value callers test for when nothing was
        // picked.
        return (await PickFileAsync(VdatPickOptions))?.FullPath ?? string.Empty;
    }

    /// <summary>
    /// Exceptions from the picker are caught and turned into null, so callers handle a failure the
    /// same way as a cancellation.
    /// </summary>
    private static async Task<FileResult?> PickFileAsync(PickOptions options)
    {
        try
        {
            return await FilePicker.Default.PickAsync(options);
        }
        catch (Exception)
        {
            // The user canceled
        }
        return null;
    }

    /// <summary>
    /// Built anew on every access. The Android and Tizen entries are broad types, so on those
    /// platforms the filter does not limit the choice to .vdat files.
    /// </summary>
    private static PickOptions VdatPickOptions
    {
        get
        {
            FilePickerFileType fileTypes = new(new Dictionary<DevicePlatform, IEnumerable<string>>
            {
                { DevicePlatform.iOS, new[] { "public.vdat.extension" } }, // UTType values
                { DevicePlatform.Android, new[] { "application/octet-stream" } }, // MIME type
                { DevicePlatform.WinUI, new[] { ".vdat" } }, // file extension
                { DevicePlatform.Tizen, new[] { "*/*" } },
                { DevicePlatform.macOS, new[] { "vdat" } } // UTType values
            });

            return new PickOptions
            {
                PickerTitle = "Eine .vdat Datei auswählen",
                FileTypes = fileTypes,
            };
        }
    }
}
