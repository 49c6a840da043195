/*
 * Holds the program state around the Aktionen: settings kept as key=value lines in vdat.ini, the
 * open project's points, and the project's three files. NAME.vdat has lines "number Y X". NAME.akt
 * has each Aktion's name on an unindented line followed by indented "prompt? value" lines, and
 * NAME.lst is the protocol. Aktionen run through AktionAsync and their prompts through
 * EingabeAsync, which either asks ILibIO and records the answer or, during replay, takes the next
 * recorded value, so NeuStartProjectAsync can rebuild the points from NAME.akt. File names are
 * built from _Projekt, so the Aktionen and file methods expect OpenProject to have run.
 */
using System.Globalization;
using System.Numerics;
using CaldeLor.Lib.Interfaces;

namespace CaldeLor.Vdat.Base;

/// <summary>
/// The program's logic: settings, projects with their points, recorded inputs and protocol, and the
/// Aktionen. All input and output goes through ILibIO. A point is the complex number X + iY, so that
/// its phase is the bearing from grid north, clockwise.
/// </summary>
public partial class GuiHelper
{
    /// <summary>
    /// Invariant culture keeps '.' as the decimal separator in files and output, whatever the
    /// system culture.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// A project's files: a new project gets all three empty, and deleting a project removes all
    /// three.
    /// </summary>
    private static readonly string[] Endungen = [".vdat", ".akt", ".lst"];

    private readonly ILibIO _IO;
    private readonly string _IniPfad;
    /// <summary>
    /// Defaults set in the constructor, then overwritten from vdat.ini. Keys the code does not use
    /// are kept and written back.
    /// </summary>
    private readonly Dictionary<string, string> _Einstellungen;
    /// <summary>
    /// Sorted by number, so the listing and NAME.vdat come out in ascending order and
    /// AnzeigeFreiePunkte finds the gaps in one pass.
    /// </summary>
    private readonly SortedDictionary<int, Complex> _Punkte = new();
    /// <summary>
    /// Maps menu text to Aktion. Replay looks up each block name of NAME.akt here, so each key must
    /// match the name its Aktion passes to AktionAsync.
    /// </summary>
    private readonly Dictionary<string, Func<Task>> _Aktionen;
    /// <summary>Path of the open project without extension, null when none is open.</summary>
    private string? _Projekt;
    /// <summary>The recorded values that answer the prompts while NAME.akt is replayed.</summary>
    private Queue<string>? _Wiedergabe;

    public GuiHelper(ILibIO io, string rootDir)
    {
        _IO = io;
        // The folder must exist before vdat.ini is read or written; CreateDirectory does nothing
        // if it already exists.
        Directory.CreateDirectory(rootDir);
        _IniPfad = Path.Combine(rootDir, "vdat.ini");
        _Einstellungen = new() { ["Projektverzeichnis"] = rootDir, ["Nachkommastellen"] = "3", ["LetztesProjekt"] = "" };
        if (File.Exists(_IniPfad))
        {
            // Splits at the first '=' only, so 'a=b=c' sets key a to 'b=c'. Lines without '=' are
            // ignored.
            foreach (string[] t in File.ReadLines(_IniPfad).Select(z => z.Split('=', 2)).Where(t => t.Length == 2))
                _Einstellungen[t[0]] = t[1];
        }
        // Written back at once, so the first start creates vdat.ini with the defaults.
        SchreibeIni();
        _Aktionen = new()
        {
            ["Eingabe von Festpunkten"] = EingabeVonFestpunktenAsync,
            ["Anzeigen einzelner Punkte"] = AnzeigenEinzelnerPunkteAsync,
            ["Löschen von Punkten"] = LoeschenVonPunktenAsync,
            ["Umnummerieren von Punkten"] = UmnummerierenVonPunktenAsync,
            ["Koordinatenverzeichnis"] = KoordinatenverzeichnisAsync,
            ["Kleinpunktberechnung"] = KleinpunktberechnungAsync,
            ["Umformung auf Messungslinie"] = UmformungAufMessungslinieAsync,
            ["Geradenschnitt"] = GeradenschnittAsync,
            ["Flächenberechnung"] = FlaechenberechnungAsync,
            ["Koordinaten Transformation"] = KoordinatentransformationAsync,
            ["Polaraufnahme"] = PolaraufnahmeAsync,
            ["Polarabsteckung"] = PolarabsteckungAsync,
            ["Bogenschlag"] = BogenschlagAsync,
            ["Schnitt Kreis/Gerade"] = SchnittKreisGeradeAsync,
            ["Polygonzug"] = PolygonzugAsync,
            ["Freie Stationierung"] = FreieStationierungAsync,
            ["Rückwärtsschnitt"] = RueckwaertsschnittAsync,
            ["Vorwärtsschnitt"] = VorwaertsschnittAsync,
        };
    }

    public VdatProgInfos VdatProgInfos { get; } = new();
    /// <summary>
    /// Path.GetFileName(null) is null, so with no project open the name is empty.
    /// </summary>
    public string CurrentProjektname => Path.GetFileName(_Projekt) ?? string.Empty;
    public string LastProjectPath => _Einstellungen["LetztesProjekt"];
    /// <summary>
    /// Parsed on each use. EinstellungenEditierenAsync stores only 0 to 8, but a value in vdat.ini
    /// that is not an integer makes int.Parse throw.
    /// </summary>
    private int Nachkommastellen => int.Parse(_Einstellungen["Nachkommastellen"]);

    private string Datei(string endung) => _Projekt + endung;

    private void SchreibeIni() => File.WriteAllLines(_IniPfad, _Einstellungen.Select(e => $"{e.Key}={e.Value}"));

    /// <summary>
    /// One line per point: number, then Y, then X. OpenProject reads them back in the same order
    /// through Punkt(y, x).
    /// </summary>
    private void SchreibePunkte() => File.WriteAllLines(Datei(".vdat"),
        _Punkte.Select(p => $"{p.Key} {p.Value.Imaginary.ToString(Inv)} {p.Value.Real.ToString(Inv)}"));

    /// <summary>Adds .vdat where there is no extension; a relative path is taken below Projektverzeichnis.</summary>
    private string VollerPfad(string path)
    {
        // Example: 'proj' becomes '<Projektverzeichnis>/proj.vdat'. An absolute path keeps its own
        // folder, and a name with another extension keeps that extension.
        path = path.Trim();
        if (!Path.HasExtension(path)) path += ".vdat";
        return Path.GetFullPath(path, Path.GetFullPath(_Einstellungen["Projektverzeichnis"]));
    }

    public bool OpenProject(string path)
    {
        path = VollerPfad(path);
        // Only the folder must exist; a missing NAME.vdat means a new project.
        string verzeichnis = Path.GetDirectoryName(path)!;
        if (!Directory.Exists(verzeichnis))
        {
            _IO.ShowMessage($"Verzeichnis {verzeichnis} nicht vorhanden");
            return false;
        }
        // _Projekt is the path without extension, such as '/p/proj', to which Datei appends each
        // extension.
        _Projekt = Path.ChangeExtension(path, null);
        _Punkte.Clear();
        if (File.Exists(Datei(".vdat")))
        {
            // Lines with other than three fields are skipped; a field that does not parse throws.
            foreach (string[] t in File.ReadLines(Datei(".vdat")).Select(z => z.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(t => t.Length == 3))
                _Punkte[int.Parse(t[0])] = Punkt(double.Parse(t[1], Inv), double.Parse(t[2], Inv));
            _IO.ShowMessage($"Projekt {CurrentProjektname} geöffnet ({_Punkte.Count} Punkte)");
        }
        else
        {
            foreach (string endung in Endungen) File.WriteAllText(Datei(endung), "");
            _IO.ShowMessage($"Projekt {CurrentProjektname} neu angelegt");
        }
        _Einstellungen["LetztesProjekt"] = path;
        SchreibeIni();
        return true;
    }

    public void CloseProject()
    {
        // The points are written while _Projekt still names the files. They stay in memory until
        // the next OpenProject or NeuStart clears them.
        if (_Projekt == null) return;
        SchreibePunkte();
        _IO.ShowMessage($"Projekt {CurrentProjektname} geschlossen");
        _Projekt = null;
    }

    public async Task DeleteProjectAsync(string path, bool nachfragen)
    {
        // Works from the path alone, so it can delete a project that is not open. File.Delete does
        // nothing for a file that is missing.
        string projekt = Path.ChangeExtension(VollerPfad(path), null), name = Path.GetFileName(projekt);
        if (nachfragen && !await _IO.AscAsync($"Projekt {name} löschen")) return;
        foreach (string endung in Endungen) File.Delete(projekt + endung);
        _IO.ShowMessage($"Projekt {name} gelöscht");
    }

    public void Quit()
    {
        // CloseProject runs first, so the points are saved before the settings.
        CloseProject();
        SchreibeIni();
    }

    public void EinstellungenAnzeigen()
    {
        _IO.ShowMessage($"Projektverzeichnis: {_Einstellungen["Projektverzeichnis"]}");
        _IO.ShowMessage($"Nachkommastellen: {_Einstellungen["Nachkommastellen"]}");
        _IO.ShowMessage($"Letztes Projekt: {LastProjectPath}");
    }

    public async Task EinstellungenEditierenAsync()
    {
        string verzeichnis = await _IO.InputAsync("Projektverzeichnis", _Einstellungen["Projektverzeichnis"]);
        // For both settings, an invalid value is reported and the old one kept.
        if (Directory.Exists(verzeichnis)) _Einstellungen["Projektverzeichnis"] = verzeichnis;
        else _IO.ShowMessage($"Verzeichnis {verzeichnis} nicht vorhanden");
        string stellen = await _IO.InputAsync("Nachkommastellen", _Einstellungen["Nachkommastellen"]);
        // Stores the parsed number, so '+3' is saved as '3'.
        if (int.TryParse(stellen, out int n) && n is >= 0 and <= 8) _Einstellungen["Nachkommastellen"] = n.ToString(Inv);
        else _IO.ShowMessage($"'{stellen}' ist keine ganze Zahl von 0 bis 8");
        SchreibeIni();
        EinstellungenAnzeigen();
    }

    public Task<string> ReadLstAsync() => File.ReadAllTextAsync(Datei(".lst"));
    public Task<string> ReadAktionenAsync() => File.ReadAllTextAsync(Datei(".akt"));
    public Task WriteAktionenAsync(string text) => File.WriteAllTextAsync(Datei(".akt"), text);

    /// <summary>
    /// Clears the points and the protocol; with reload, every Aktion of NAME.akt runs again, its
    /// recorded values answering its prompts in order.
    /// </summary>
    public async Task NeuStartProjectAsync(bool nachfragen = false, bool reload = false)
    {
        if (nachfragen && !await _IO.AscAsync($"Projekt {CurrentProjektname} neu starten")) return;
        // NAME.akt is kept; only the points and the protocol are reset.
        _Punkte.Clear();
        File.WriteAllText(Datei(".lst"), "");
        if (reload)
        {
            var bloecke = new List<(string Name, Queue<string> Werte)>();
            // An unindented line opens a block named by it. An indented line adds the text after
            // its first '?', trimmed, or the whole line when it has no '?'. Example: '  Y? 123.4'
            // adds '123.4'. Indented lines before the first block are dropped.
            foreach (string zeile in File.ReadAllLines(Datei(".akt")).Where(z => z.Trim().Length > 0))
            {
                if (!char.IsWhiteSpace(zeile[0])) bloecke.Add((zeile.Trim(), new()));
                else if (bloecke.Count > 0) bloecke[^1].Werte.Enqueue(zeile[(zeile.IndexOf('?') + 1)..].Trim());
            }
            foreach (var (name, werte) in bloecke)
            {
                if (!_Aktionen.TryGetValue(name, out Func<Task>? aktion))
                {
                    _IO.ShowMessage($"Aktion {name} unbekannt");
                    continue;
                }
                // While _Wiedergabe is set, nothing is appended to NAME.akt, so replaying does not
                // record the Aktionen twice. finally leaves replay mode even when the Aktion
                // throws, and that exception stops the remaining blocks.
                _Wiedergabe = werte;
                try { await aktion(); }
                finally { _Wiedergabe = null; }
            }
        }
        SchreibePunkte();
        _IO.ShowMessage($"Projekt {CurrentProjektname} neu gestartet ({_Punkte.Count} Punkte)");
    }

    /// <summary>Free point numbers from 1 up, as ranges.</summary>
    public void AnzeigeFreiePunkte()
    {
        var frei = new List<string>();
        int n = 1;
        // n is the lowest number not yet seen, and numbers below 1 are skipped. Example: numbers
        // 1, 2, 5, 9 give '3-4, 6-8, ab 10'.
        foreach (int nr in _Punkte.Keys.Where(k => k >= 1))
        {
            // A gap of one number is shown alone: numbers 5 and 7 give n = 6, and 6 is not less
            // than 6, so '6'.
            if (nr > n) frei.Add(nr - 1 > n ? $"{n}-{nr - 1}" : $"{n}");
            n = nr + 1;
        }
        frei.Add($"ab {n}");
        _IO.ShowMessage("Freie Punktnummern: " + string.Join(", ", frei));
    }

    /// <summary>An empty answer to a required input ends the Aktion.</summary>
    private sealed class AbbruchException : Exception { }

    /// <summary>
    /// Records the Aktion in NAME.akt (not while replaying) and NAME.lst, runs it and writes the points.
    /// </summary>
    private async Task AktionAsync(string name, Func<Task> aktion)
    {
        // Live, the name opens a new unindented block in NAME.akt that the following prompts fill;
        // in replay it is only printed. The protocol gets it either way.
        if (_Wiedergabe == null) File.AppendAllText(Datei(".akt"), name + "\n");
        else _IO.PrintLine(name);
        Protokoll(name);
        // An AbbruchException ends the Aktion quietly and keeps what it stored. finally writes the
        // points even when another exception propagates.
        try { await aktion(); }
        catch (AbbruchException) { }
        finally { SchreibePunkte(); }
    }

    private void Protokoll(string zeile) => File.AppendAllText(Datei(".lst"), zeile + "\n");

    /// <summary>
    /// Each line goes to NAME.lst and to the protocol view of ILibIO.
    /// </summary>
    private void Ergebnis(params string[] zeilen)
    {
        foreach (string zeile in zeilen)
        {
            Protokoll(zeile);
            _IO.ShowProtocol(zeile);
        }
    }

    private async Task<string> EingabeAsync(string prompt)
    {
        string wert;
        if (_Wiedergabe == null)
        {
            wert = await _IO.InputAsync(prompt);
            // The two-space indent and the 'prompt? value' form are what NeuStartProjectAsync
            // parses back.
            File.AppendAllText(Datei(".akt"), $"  {prompt}? {wert}\n");
        }
        else
        {
            // A used-up recording answers empty, which ends the number loops and makes a required
            // input end the Aktion.
            wert = _Wiedergabe.Count > 0 ? _Wiedergabe.Dequeue() : "";
            _IO.PrintLine($"{prompt}? {wert}");
        }
        Protokoll($"{prompt}? {wert}");
        return wert;
    }

    /// <summary>
    /// Turns an empty answer into AbbruchException, which AktionAsync catches.
    /// </summary>
    private static T Pflicht<T>(T? wert) where T : struct => wert ?? throw new AbbruchException();

    private async Task<double?> ZahlOderLeerAsync(string prompt)
    {
        while (true)
        {
            string s = await EingabeAsync(prompt);
            if (s.Length == 0) return null;
            // A comma counts as the decimal point, so '12,5' gives 12.5. Text that is not a number
            // is reported and asked again; in replay, the next recorded value is taken.
            if (double.TryParse(s.Replace(',', '.'), NumberStyles.Float, Inv, out double zahl)) return zahl;
            _IO.FlashMessage($"'{s}' ist keine Zahl");
        }
    }

    private async Task<double> ZahlAsync(string prompt) => Pflicht(await ZahlOderLeerAsync(prompt));

    /// <summary>
    /// A point number, null for an empty answer. vorhanden: true, the point must exist; false, it must
    /// not; null, either (a new point overwrites an existing one).
    /// </summary>
    private async Task<int?> NummerAsync(string prompt, bool? vorhanden = null)
    {
        while (true)
        {
            string s = await EingabeAsync(prompt);
            // An empty answer returns null, which ends the loops that read numbers until one is
            // empty.
            if (s.Length == 0) return null;
            // A rejected number is reported and the prompt repeats.
            if (!int.TryParse(s, out int nr)) _IO.FlashMessage($"'{s}' ist keine Zahl");
            else if (vorhanden != null && _Punkte.ContainsKey(nr) != vorhanden)
                _IO.FlashMessage(vorhanden.Value ? $"Punkt {nr} nicht vorhanden" : $"Punkt {nr} schon vorhanden");
            else return nr;
        }
    }

    /// <summary>
    /// Any number is accepted; Neupunkt overwrites a point already stored under it.
    /// </summary>
    private async Task<int> NeupunktAsync(string prompt) => Pflicht(await NummerAsync(prompt));

    /// <summary>
    /// The number must exist, so the lookup cannot fail.
    /// </summary>
    private async Task<Complex> PunktAsync(string prompt) => _Punkte[Pflicht(await NummerAsync(prompt, true))];

    /// <summary>
    /// Y comes first, as prompted and stored; X becomes the real part.
    /// </summary>
    private static Complex Punkt(double y, double x) => new(x, y);

    /// <summary>A number with the given decimals; one that rounds to zero is shown without a sign.</summary>
    private static string Text(double wert, int stellen) => (Math.Abs(wert) < 0.5 * Math.Pow(10, -stellen) ? 0 : wert).ToString("F" + stellen, Inv);

    /// <summary>
    /// Uses the decimals setting. With 3 decimals, −0.0004 is below half a unit of the last place,
    /// so it prints '0.000' rather than '-0.000'.
    /// </summary>
    private string Text(double wert) => Text(wert, Nachkommastellen);

    /// <summary>
    /// The 'number Y X' format used by the listings and by each stored point.
    /// </summary>
    private string Zeile(int nr) => $"{nr} {Text(_Punkte[nr].Imaginary)} {Text(_Punkte[nr].Real)}";

    private void Neupunkt(int nr, Complex punkt)
    {
        // Overwrites any point stored under that number and writes its line to the protocol.
        _Punkte[nr] = punkt;
        Ergebnis(Zeile(nr));
    }
}
