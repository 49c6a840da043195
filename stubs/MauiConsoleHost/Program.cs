// Stand-in for the MAUI platform (WinUI/Android), which has none for Linux: runs the real app, its
// shell and pages in a terminal, one line of standard input at a time. It does the platform's part,
// as src/WinUI does on Windows, and none of the app's work.
using System.Collections.Concurrent;
using System.Reflection;
using CaldeLor.Vdat.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Storage;

new Konsole().Run();

/// <summary>The one UI thread: runs the posted work in order; the app's dispatcher and synchronization context.</summary>
sealed class Schleife : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> _Arbeit = new();
    private readonly Thread _Thread = Thread.CurrentThread;

    public override void Post(SendOrPostCallback d, object? state) => _Arbeit.Add(() => d(state));
    public bool IsDispatchRequired => Thread.CurrentThread != _Thread;
    public bool Dispatch(Action action) { _Arbeit.Add(action); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action) { Task.Delay(delay).ContinueWith(_ => Dispatch(action)); return true; }
    public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
    public IDispatcher? GetForCurrentThread() => IsDispatchRequired ? null : this;

    /// <summary>Runs work until the app waits for input, or nothing has run for 300 ms while it is not busy.</summary>
    public void Ausfuehren(Func<bool> wartet, Func<bool> beschaeftigt)
    {
        DateTime zuletzt = DateTime.Now;
        while (true)
        {
            if (_Arbeit.TryTake(out Action? arbeit, wartet() ? 0 : 50))
            {
                try { arbeit(); }
                catch (Exception e) { Console.Error.WriteLine(e); }
                zuletzt = DateTime.Now;
            }
            else if (wartet() || !beschaeftigt() && DateTime.Now - zuletzt > TimeSpan.FromMilliseconds(300)) return;
        }
    }
}

/// <summary>The app's services, and the three dialogs that MAUI asks for by key.</summary>
sealed class Dienste(IServiceProvider app, Konsole konsole) : IKeyedServiceProvider
{
    public object? GetService(Type typ) => app.GetService(typ);
    public object? GetKeyedService(Type typ, object? key) => key switch
    {
        "Microsoft.Maui.Controls.DisplayAlert" => (Func<Page, AlertArguments, Task<bool>>)konsole.Alert,
        "Microsoft.Maui.Controls.DisplayActionSheet" => (Func<Page, ActionSheetArguments, Task<string>>)konsole.ActionSheet,
        "Microsoft.Maui.Controls.DisplayPrompt" => (Func<Page, PromptArguments, Task<string>>)konsole.Prompt,
        _ => ((IKeyedServiceProvider)app).GetKeyedService(typ, key)
    };
    public object GetRequiredKeyedService(Type typ, object? key) => GetKeyedService(typ, key) ?? throw new InvalidOperationException($"{typ} {key}");
}

sealed class Stellvertreter<T>(CommandMapper? befehle = null) : ElementHandler<T, object>(new PropertyMapper<T, IElementHandler>(), befehle) where T : class, IElement
{
    protected override object CreatePlatformElement() => new();
}

sealed class SeitenHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, IViewHandler>())
{
    protected override object CreatePlatformView() => new();
}

/// <summary>Asks for a file path; only an existing file is picked.</summary>
sealed class Dateiauswahl : IFilePicker
{
    public async Task<FileResult?> PickAsync(PickOptions? options = null)
    {
        string? pfad = await Shell.Current.CurrentPage.DisplayPromptAsync(options?.PickerTitle ?? "Dateiauswahl", "Datei?");
        return File.Exists(pfad) ? new FileResult(Path.GetFullPath(pfad)) : null;
    }

    public Task<IEnumerable<FileResult>?> PickMultipleAsync(PickOptions? options = null) => throw new NotSupportedException();
}

/// <summary>The text UI: prints the pages, their output and dialogs; takes buttons, inputs and answers.</summary>
sealed class Konsole
{
    private readonly Schleife _Schleife = new();
    /// <summary>The open dialog: its text, and what takes a line and says whether it answered.</summary>
    private (string Text, Func<string, bool> Antwort)? _Dialog;
    /// <summary>The entry that waits for its answer.</summary>
    private (Entry Entry, Label Label)? _Eingabe;
    private Entry? _Beantwortet;
    private string _Ausgegeben = "";
    private bool _SelbstGesetzt;
    private Page? _Seite;

    public void Run()
    {
        SynchronizationContext.SetSynchronizationContext(_Schleife);
        DispatcherProvider.SetCurrent(_Schleife);
        MauiApp app = MauiProgram.CreateMauiApp();
        var kontext = new MauiContext(new Dienste(app.Services, this));
        typeof(FilePicker).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [new Dateiauswahl()]);
        var anwendung = app.Services.GetRequiredService<IApplication>();
        var befehle = new CommandMapper<IApplication, IElementHandler> { ["Terminate"] = (_, _, _) => Environment.Exit(0) };
        Handler(anwendung, new Stellvertreter<IApplication>(befehle), kontext);
        var fenster = (Window)anwendung.CreateWindow(new ActivationState(kontext));
        Handler(fenster, new Stellvertreter<IWindow>(), kontext);
        fenster.DescendantAdded += (_, e) => Einhaengen(e.Element, kontext);
        Einhaengen(fenster.Page!, kontext);
        ((IShellContentController)Shell.Current.Items[0].Items[0].Items[0]).GetOrCreateContent();
        ((IWindow)fenster).Created();
        ((IWindow)fenster).Activated();
        while (true)
        {
            // The entry just answered stays enabled until its poll loop ends.
            _Schleife.Ausfuehren(() => _Dialog != null || _Eingabe != null, () => _Beantwortet?.IsEnabled == true);
            Lesen();
        }
    }

    private static void Handler(IElement element, IElementHandler handler, IMauiContext kontext)
    {
        handler.SetMauiContext(kontext);
        element.Handler = handler;
    }

    /// <summary>
    /// Gives a page its handler and follows its console, editors and entry; a page has run its
    /// OnAppearing by now, so what it did so far is taken up first.
    /// </summary>
    private void Einhaengen(Element element, IMauiContext kontext)
    {
        if (element is not Page seite) return;
        Handler(seite, new SeitenHandler(), kontext);
        if (seite is not ConsolePage) return;
        var konsole = (Editor)Feld(seite, "_Editor");
        Ausgeben(konsole.Text);
        konsole.TextChanged += (_, e) => Ausgeben(e.NewTextValue);
        foreach (Editor editor in seite.GetVisualTreeDescendants().OfType<Editor>().Where(e => e != konsole))
        {
            if (!string.IsNullOrEmpty(editor.Text)) Console.WriteLine(editor.Text);
            editor.TextChanged += (_, e) => { if (!_SelbstGesetzt) Console.WriteLine(e.NewTextValue); };
        }
        var entry = (Entry)Feld(seite, "_Entry");
        var label = (Label)Feld(seite, "_EntryLabel");
        if (entry.IsEnabled) _Eingabe = (entry, label);
        entry.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Entry.IsEnabled) && entry.IsEnabled) _Eingabe = (entry, label); };
    }

    private static object Feld(Page seite, string name) => typeof(ConsolePage).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(seite)!;

    /// <summary>A page copies the console text of the one before: only what is appended to it is new.</summary>
    private void Ausgeben(string? text)
    {
        text ??= "";
        if (text.Length == 0 && _Ausgegeben.Length > 0) Console.Write("\e[H\e[2J");   // the console is emptied: clear the screen
        else if (text.StartsWith(_Ausgegeben)) Console.Write(text[_Ausgegeben.Length..]);
        _Ausgegeben = text;
    }

    private void Lesen()
    {
        Page seite = Shell.Current.CurrentPage;
        if (seite != _Seite) Kopf(_Seite = seite);
        if (_Dialog is { } dialog)
        {
            Console.WriteLine(dialog.Text);
            _Dialog = null;
            if (!dialog.Antwort(Zeile())) _Dialog = dialog;
        }
        else if (_Eingabe is var (entry, label))
        {
            Console.WriteLine($"> {label.Text}{Vorgabe(entry.Text)}");
            entry.Text = Vorbelegt(Zeile().Trim(), entry.Text);
            _Eingabe = null;
            _Beantwortet = entry;
            entry.SendCompleted();
        }
        else
        {
            List<(string Text, Action Klick)> auswahl = Auswahl(seite);
            string zeile = Zeile().Trim();
            int i = int.TryParse(zeile, out int n) ? n - 1 : auswahl.FindIndex(a => a.Text == zeile);
            if (i >= 0 && i < auswahl.Count) auswahl[i].Klick();
            else Kopf(seite);
        }
    }

    private void Kopf(Page seite)
    {
        Console.WriteLine($"== {seite.GetVisualTreeDescendants().OfType<Label>().FirstOrDefault()?.Text ?? seite.Title} ==");
        Console.WriteLine(Liste(Auswahl(seite).Select(a => a.Text)));
    }

    /// <summary>The buttons of a page, and an editable editor listed like one.</summary>
    private List<(string Text, Action Klick)> Auswahl(Page seite)
    {
        var auswahl = new List<(string, Action)>();
        foreach (IVisualTreeElement element in seite.GetVisualTreeDescendants())
        {
            if (element is Button button) auswahl.Add((button.Text, button.SendClicked));
            else if (element is Editor { IsReadOnly: false } editor) auswahl.Add(("Text bearbeiten", () => Bearbeiten(editor)));
        }
        return auswahl;
    }

    private void Bearbeiten(Editor editor)
    {
        Console.WriteLine(editor.Text);
        Console.WriteLine("> neuer Text, bis zu einer Zeile mit .");
        string text = "";
        for (string zeile; (zeile = Zeile()) != ".";) text += zeile + "\n";
        _SelbstGesetzt = true;
        editor.Text = text;
        _SelbstGesetzt = false;
    }

    public Task<bool> Alert(Page seite, AlertArguments a)
    {
        if (a.Accept == null)
        {
            Console.WriteLine($"== {a.Title}: {a.Message} [{a.Cancel}]");
            return Task.FromResult(false);
        }
        return Frage<bool>($"== {a.Title}: {a.Message} [{a.Accept}/{a.Cancel}]",
            (z, t) => z == a.Accept || z == "j" ? t.TrySetResult(true) : (z == a.Cancel || z == "n") && t.TrySetResult(false));
    }

    public Task<string> ActionSheet(Page seite, ActionSheetArguments a)
    {
        List<string> knoepfe = [.. a.Buttons, .. new[] { a.Destruction, a.Cancel }.OfType<string>()];
        return Frage<string>($"== {a.Title}\n{Liste(knoepfe)}",
            (z, t) => (int.TryParse(z, out int n) ? knoepfe.ElementAtOrDefault(n - 1) : knoepfe.Find(k => k == z)) is string k && t.TrySetResult(k));
    }

    public Task<string> Prompt(Page seite, PromptArguments a) =>
        Frage<string>($"== {a.Title}: {a.Message}{Vorgabe(a.InitialValue)} (! = {a.Cancel})",
            (z, t) => t.TrySetResult(z == "!" ? null! : Vorbelegt(z, a.InitialValue)));

    private Task<T> Frage<T>(string text, Func<string, TaskCompletionSource<T>, bool> antwort)
    {
        var tcs = new TaskCompletionSource<T>();
        _Dialog = (text, z => antwort(z.Trim(), tcs));
        return tcs.Task;
    }

    private static string Liste(IEnumerable<string> texte) => string.Join("  ", texte.Select((t, i) => $"[{i + 1}] {t}"));

    private static string Vorgabe(string? text) => string.IsNullOrEmpty(text) ? "" : $" [{text}]";

    /// <summary>An empty line keeps the pre-filled text, - clears it.</summary>
    private static string Vorbelegt(string zeile, string? vorgabe) => zeile == "" ? vorgabe ?? "" : zeile == "-" ? "" : zeile;

    /// <summary>The next line of standard input; its end ends the program.</summary>
    private static string Zeile()
    {
        string? zeile = Console.ReadLine();
        if (zeile == null) Environment.Exit(0);
        return zeile;
    }
}
