/*
 * Exercises GuiHelper directly, without the console host, through SkriptIO: an ILibIO that records
 * every output line and answers prompts from a queue. Projekt writes t.vdat in a fresh temporary
 * folder, builds the helper on that folder and opens t, so each test starts with an open project.
 * The queued answers must match the order in which the tested method asks for them. The tests
 * cover path handling, the decimal setting, replay of recorded actions, free numbers and edge
 * cases of two calculations.
 */
using CaldeLor.Lib.Interfaces;
using CaldeLor.Vdat.Base;
using Xunit;

namespace CaldeLor.Vdat.Tests;

/// <summary>The rules under the jobs, on GuiHelper with scripted answers.</summary>
public class GuiHelperTests
{
    private sealed class SkriptIO(params string[] antworten) : ILibIO
    {
        private readonly Queue<string> _Antworten = new(antworten);
        public List<string> Ausgabe { get; } = [];
        public void ShowMessage(string msg) => Ausgabe.Add(msg);
        public void ShowMessage(string msg, Exception ex) => Ausgabe.Add(msg);
        public void FlashMessage(string msg) => Ausgabe.Add(msg);
        public void ShowProtocol(string msg) => Ausgabe.Add(msg);
        public void Print(string s) => Ausgabe.Add(s);
        public void PrintLine(string s) => Ausgabe.Add(s);
        /// <summary>
        /// An exhausted queue answers "", which ends input loops. The prompt is recorded with "?"
        /// so tests can count prompts.
        /// </summary>
        public Task<string> InputAsync(string prompt, string defaultValue = "")
        {
            Ausgabe.Add(prompt + "?");
            return Task.FromResult(_Antworten.TryDequeue(out string? antwort) ? antwort : "");
        }
        public Task<string> InputMLAsync(string prompt, string defaultValue = "") => InputAsync(prompt, defaultValue);
        /// <summary>
        /// Unlike InputAsync, this has no fallback, so a missing answer makes Dequeue throw; only
        /// an answer equal to accept counts as yes.
        /// </summary>
        public Task<bool> AscAsync(string prompt, string accept = "Ja", string cancel = "Nein") => Task.FromResult(_Antworten.Dequeue() == accept);
    }

    private static (GuiHelper Helper, SkriptIO IO, string Ordner) Projekt(string punkte, params string[] antworten)
    {
        var io = new SkriptIO(antworten);
        string ordner = Directory.CreateTempSubdirectory("vdat").FullName;
        File.WriteAllText(Path.Combine(ordner, "t.vdat"), punkte);
        var helper = new GuiHelper(io, ordner);
        Assert.True(helper.OpenProject("t"));
        return (helper, io, ordner);
    }

    [Fact]
    public void ProjektpfadWirdErgaenzt()
    {
        var (helper, _, ordner) = Projekt("");
        string anderer = Directory.CreateTempSubdirectory("vdat").FullName;
        // A bare name is resolved against the constructor's folder, with .vdat appended.
        Assert.Equal(Path.Combine(ordner, "t.vdat"), helper.LastProjectPath);
        // Spaces are trimmed and a full path with another extension is accepted; the name becomes
        // q and q.lst is created beside it.
        Assert.True(helper.OpenProject($" {Path.Combine(anderer, "q.neu")} "));
        Assert.Equal("q", helper.CurrentProjektname);
        Assert.True(File.Exists(Path.Combine(anderer, "q.lst")));
        // The subfolder fehlt does not exist, so opening fails.
        Assert.False(helper.OpenProject("fehlt/x"));
    }

    [Fact]
    public async Task NachkommastellenGeltenFuerKoordinatenUndNurGanzeZahlen()
    {
        // The first edit rejects "abc" as the number of decimal places; the second sets 1, which
        // the listing then uses.
        var (helper, io, _) = Projekt(Konsole.Punkte, "", "abc", "", "1");
        await helper.EinstellungenEditierenAsync();
        Assert.Contains("'abc' ist keine ganze Zahl von 0 bis 8", io.Ausgabe);
        await helper.EinstellungenEditierenAsync();
        await helper.KoordinatenverzeichnisAsync();
        Assert.Contains("5 1050.0 1200.0", io.Ausgabe);
    }

    [Fact]
    public async Task NeustartUeberspringtUnbekannteAktionUndEndetBeiFehlendemWert()
    {
        var (helper, io, ordner) = Projekt("");
        // An unknown action with its indented line, then point 8 complete and point 9 without X.
        await helper.WriteAktionenAsync("Unsinn\n  Wert? 1\nEingabe von Festpunkten\n  Punktnummer? 8\n  Y? 5\n  X? 6\n  Punktnummer? 9\n  Y? 7\n");
        // The unknown action is reported and skipped; the replay stops at point 9's missing X, so
        // only point 8 is stored.
        await helper.NeuStartProjectAsync(reload: true);
        Assert.Contains("Aktion Unsinn unbekannt", io.Ausgabe);
        Assert.Equal("Projekt t neu gestartet (1 Punkte)", io.Ausgabe[^1]);
        Assert.Equal("8 5 6\n", File.ReadAllText(Path.Combine(ordner, "t.vdat")));
    }

    [Fact]
    public void FreiePunkteEinzelnUndOhnePunkte()
    {
        var (helper, io, _) = Projekt("2 0 0\n4 0 0\n");
        // Isolated free numbers appear alone, and everything after the highest number 4 appears as
        // "ab 5".
        helper.AnzeigeFreiePunkte();
        Assert.Equal("Freie Punktnummern: 1, 3, ab 5", io.Ausgabe[^1]);
        // A project without points leaves every number from 1 free.
        helper.OpenProject("leer");
        helper.AnzeigeFreiePunkte();
        Assert.Equal("Freie Punktnummern: ab 1", io.Ausgabe[^1]);
    }

    [Fact]
    public async Task TangenteGibtEinenSchnittpunkt()
    {
        var (helper, io, _) = Projekt(Konsole.Punkte, "1", "30", "6", "7", "19", "20");
        await helper.SchnittKreisGeradeAsync();
        Assert.Contains("19 1000.000 1030.000", io.Ausgabe);
        Assert.Single(io.Ausgabe, "Neupunktnummer?");
    }

    [Fact]
    public async Task TransformationAusZweiPunktenIstExakt()
    {
        // Both 100 apart in each system, so the scale is 1 and two points leave no redundancy,
        // hence zero residuals; point 3 maps to 5100/5900.
        var (helper, io, _) = Projekt(Konsole.Punkte, "1", "5000", "6000", "2", "5000", "5900", "", "3", "50", "");
        await helper.KoordinatentransformationAsync();
        // Skipping to the first Maßstab line and taking six checks the result lines in their
        // order.
        Assert.Equal(["Maßstab: 1.000000", "Drehwinkel: 100.0000", "Y0: 4000.000", "X0: 7000.000", "1 vY 0.000 vX 0.000", "2 vY 0.000 vX 0.000"],
            io.Ausgabe.SkipWhile(z => !z.StartsWith("Maßstab")).Take(6));
        Assert.Contains("50 5100.000 5900.000", io.Ausgabe);
    }
}
