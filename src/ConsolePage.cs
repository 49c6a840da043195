/*
 * Console-style page that shows program output in a read-only editor and reads lines through an
 * entry, falling back to dialogs when these are hidden. Write and WriteLine append text on the
 * main thread and scroll to the end once a burst of writes pauses. ReadInputWithDefault enables
 * the entry and waits until _Editing is cleared by completing the entry, pressing back or leaving
 * the page. OnAppearing takes over the text of the console page registered in VdatMaui.Instance
 * and then registers itself there.
 */
namespace CaldeLor.Vdat.Maui;

public class ConsolePage : ContentPage
{
    /// <summary>
    /// Counts Write calls in the current burst; only the call that finds the count unchanged after
    /// its delay scrolls.
    /// </summary>
    private int _WriteCounter;

    protected readonly Editor _Editor;
    protected readonly ScrollView _EditorWithScrollbars;
    protected readonly Label _EntryLabel;
    protected readonly Entry _Entry;
    protected readonly Button _ZurueckButton;
    /// <summary>
    /// True while ReadInputWithDefault waits; clearing it ends the wait.
    /// </summary>
    private bool _Editing;
    /// <summary>
    /// Limits focus attempts to two per read.
    /// </summary>
    private int _EntryFocusCount;

    public ConsolePage()
    {
        // Read-only and growing with its text, so scrolling is done by the surrounding ScrollView.
        _Editor = new Editor
        {
            AutoSize = EditorAutoSizeOption.TextChanges,
            IsReadOnly = true,
            FontFamily = "CascadiaMono",
            IsSpellCheckEnabled = false,
            IsTextPredictionEnabled = false,
            BackgroundColor = Color.FromArgb("F0F0F0")
        };

        _EditorWithScrollbars = new ScrollView
        {
            Orientation = ScrollOrientation.Vertical,
            MinimumHeightRequest = 100,
            MinimumWidthRequest = 100,
        };

        _EntryLabel = new Label { FontAttributes = FontAttributes.Bold };

        // Stays disabled until a read is pending.
        _Entry = new Entry
        {
            Placeholder = "Eingabe:",
            FontFamily = "CascadiaMono",
            IsSpellCheckEnabled = false,
            IsTextPredictionEnabled = false,
            ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
            IsEnabled = false
        };

        _ZurueckButton = new Button { Text = "zurück" };

        _EditorWithScrollbars.Content = _Editor;

        _Entry.Completed += OnEntryCompleted;

        _ZurueckButton.Clicked += OnButtonZurueck_ClickedAsync;

        _Editing = false;
    }

    public void Write(string text)
    {
        // The editor must be changed on the main thread; from other threads the update is posted
        // and Write returns before it runs.
        if (MainThread.IsMainThread) UpdateEditor();
        else MainThread.BeginInvokeOnMainThread(UpdateEditor);

        async void UpdateEditor()
        {
            if(_Editor.IsVisible)
            {
                // Wenn nur an editor angehängt wird, so wird das UI für jedes Zeichen neu gezeichnet und ein Aufruf dauert bis zu 2
                // Sekunden. Also warten wir eine kurz bevor wir das UI zeichnen ob noch eine weitere Ausgabe gemacht wird.
                ++_WriteCounter;
                _Editor.Text += text;
                int writeCounterCopy = _WriteCounter;
                // e.g. three writes within 100 ms raise the counter to 1, 2, 3; the first two find
                // 3 and skip, and the third scrolls once and resets it to 0.
                await Task.Delay(TimeSpan.FromMilliseconds(100));
                if (writeCounterCopy == _WriteCounter)
                {
                    _WriteCounter = 0;
                    await _EditorWithScrollbars.ScrollToAsync(_Editor, position: ScrollToPosition.End, false);
                }
            }
            else
            {
                await DisplayAlert("Ausgabe", text, "OK");
            }
        }
    }

    public void WriteLine(string text) => Write(text + "\n");

    private void OnEntryCompleted(object? sender, EventArgs e)
    {
        _Editing = false;
    }

    private async void OnButtonZurueck_ClickedAsync(object? sender, EventArgs e)
    {
        // SendBackButtonPressed runs OnBackButtonPressed, so a pending input is ended first; only
        // without one does the page navigate up.
        if (!SendBackButtonPressed())
        {
            await Shell.Current.GoToAsync("..");    // von allein Ausserhalb von Shell wird Console-Seite nicht entfernt
        }
    }

    public async Task<string> ReadInputWithDefault(string prompt, string _default = "")
    {
        if (MainThread.IsMainThread) return await UpdateEditorWithDefault();
        var tcs = new TaskCompletionSource<string>();
        // Off the main thread the result is handed back through the completion source.
        MainThread.BeginInvokeOnMainThread(async () => tcs.SetResult(await UpdateEditorWithDefault()));
        return await tcs.Task;

        async Task<string> UpdateEditorWithDefault()
        {
            if (_Entry.IsVisible)
            {
                _EntryLabel.Text = prompt;
                _Entry.Text = _default;
                _Entry.IsEnabled = true;

                _Editing = true;
                _EntryFocusCount = 0;
                // Polls every 500 ms until _Editing is cleared; the entry's text at that moment
                // becomes the result.
                while(_Editing)
                {
                    // Wenn die entry nicht mehr sichtbar wird beim Focus holen keine EntryFocusController Exception!
                    if (!_Entry.IsFocused && _EntryFocusCount < 2)
                    {
                        ++_EntryFocusCount;
                        _Entry.Focus();
                    }
                    await Task.Delay(TimeSpan.FromMilliseconds(500));
                }
                string eingabe = _Entry.Text;
                // Echoes the answer into the output, e.g. prompt "Name" and input "abc" give
                // "Name? abc".
                VdatMaui.Instance.PrintLine($"{prompt}? {eingabe}");

                _EntryLabel.Text = _Entry.Text = string.Empty;
                _Entry.IsEnabled = false;
                return eingabe;
            }
            else
            {
                // The dialog starts with _default; cancel yields null, which becomes an empty
                // string.
                return await DisplayPromptAsync("Eingabe", $"{prompt}?", "OK", "Abbrechen", null, -1, null, _default) ?? string.Empty;
            }
        }
    }

    public async Task<bool> ReadAscAsync(string prompt, string accept, string cancel)
    {
        if (MainThread.IsMainThread) return await ReadAsc();
        var tcs = new TaskCompletionSource<bool>();
        MainThread.BeginInvokeOnMainThread(async () => tcs.SetResult(await ReadAsc()));
        return await tcs.Task;

        async Task<bool>ReadAsc() => await DisplayAlert("Frage", $"{prompt}?", accept, cancel);
    }

    public Color TextColor(Color color) => _Editor.TextColor = color;
    public Color TextColor(int r, int g, int b) => _Editor.TextColor = Color.FromRgb(r, g, b);

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Falls back to the initial window size when no application is current.
        WidthRequest = Application.Current?.Windows[0].Width - App.InitialWindowBorder ?? App.InitialWindowWidth - App.InitialWindowBorder;
        HeightRequest = Application.Current?.Windows[0].Height - App.InitialWindowBorder ?? App.InitialWindowHeight - App.InitialWindowBorder;

        Shell.SetNavBarIsVisible(this, false);

        // Copies the text of the currently registered page before registering this one; reversing
        // the steps would copy this page's own empty text.
        lock (VdatMaui.Instance)
        {
            _Editor.Text = VdatMaui.Instance.ConsolePage._Editor.Text;
            VdatMaui.Instance.ConsolePage = this;
        }

        if (_Editor.IsVisible)                              // Wenn in Shell nur explizit zuvor erzeugte Vdat-Apps geladen werden ist Editor unsichtbar.
        {
            int editorFocusCount = 0;
            // At most ten focus attempts, 100 ms apart, before scrolling to the end.
            while (!_Editor.IsFocused && editorFocusCount < 10)
            {
                ++editorFocusCount;
                _Editor.Focus();
                await Task.Delay(TimeSpan.FromMilliseconds(100));
            }
            await _EditorWithScrollbars.ScrollToAsync(_Editor, position: ScrollToPosition.End, false);
        }
    }

    // Wenn vom Vdat-Programm zurück zu anderer ConsolePage gewechselt wird, deren Konstructor
    // mittels ConnectConsolePage wieder an App angemeldet wird, so wird bei der bisherigen
    // ConsolePage als letzte vor dem Konstructor OnDisappearing aufgerufen. OnAppearing wird
    // aber vor dem Aufruf des Konstructors ausgeführt, sonst wäre kein ordentlicher Update
    // des Texteditors mehr moeglich.

    protected override void OnDisappearing()
    {
        // Ends a pending read, which then returns the entry's current text.
        _Editing = false;
        base.OnDisappearing();
    }

    protected override bool OnBackButtonPressed()
    {
        // Consumes the back press while reading, finishing the input instead of leaving.
        if (_Editing)
        {
            _Editing = false;
            return true;
        }
        else return false;
    }
}
