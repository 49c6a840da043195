/*
 * Tests the Aktion menu of project t end to end. Each test feeds scripted answers to the console
 * host through Konsole.Starten, then checks the captured output and the files left in the
 * temporary folder. Most tests open t either through the local Starten helper or by spelling out
 * the answers "1" and "t". They cover point entry, display, deletion, renumbering, free numbers
 * and the protocol view. They also check editing and replaying the recorded inputs in t.akt,
 * reading t.vdat and t.lst after the process exits.
 */
using Xunit;

namespace CaldeLor.Vdat.Tests;

public class AktionTests
{
    /// <summary>
    /// The collection expression puts "1" (open or create a project) and "t" (its name) before the
    /// test's own answers, so every scripted run starts inside project t holding the given points.
    /// </summary>
    private static string Starten(string punkte, params string[] zeilen) => Konsole.Starten(Konsole.Ordner(punkte), ["1", "t", .. zeilen]);

    [Fact]
    public void EingabeVonFestpunktenBleibtNachWiederoeffnen()
    {
        // An empty points string gives an empty t.vdat, so the project starts with no points.
        string ordner = Konsole.Ordner("");
        // "abc" is rejected at the X prompt and the prompt repeats, so "1000" becomes X of point
        // 2. The empty answer ends the entry loop, and closing and reopening the project proves
        // the points were saved.
        string ausgabe = Konsole.Starten(ordner, "1", "t", "Aktion", "Eingabe von Festpunkten", "1", "1000", "1000", "2", "1100,5", "abc", "1000", "",
            "Projekt schließen", "1", "t", "Aktion", "Koordinatenverzeichnis");
        // The echoed wrong input and the error message come before the repeated "> X" prompt.
        Assert.Contains("X? abc\n'abc' ist keine Zahl\n> X\n", ausgabe);
        Assert.Contains("Projekt t geöffnet (2 Punkte)", ausgabe);
        Assert.Contains("1 1000.000 1000.000\n2 1100.500 1000.000\n2 Punkte\n", ausgabe);
        // The file keeps numbers unpadded with a decimal point: "1100,5", entered with a comma, is
        // stored as 1100.5 and listed as 1100.500.
        Assert.Equal("1 1000 1000\n2 1100.5 1000\n", File.ReadAllText(Konsole.Datei(ordner, "t.vdat")));
    }

    [Fact]
    public void AnzeigenEinzelnerPunkte()
    {
        // Point 9 is not in Konsole.Punkte, so a message and a fresh prompt appear; the empty
        // answer ends the display loop.
        string ausgabe = Starten(Konsole.Punkte, "Aktion", "Anzeigen einzelner Punkte", "2", "9", "5", "");
        Assert.Contains("2 1100.000 1000.000\n", ausgabe);
        Assert.Contains("Punkt 9 nicht vorhanden\n> Punktnummer\n", ausgabe);
        Assert.Contains("5 1050.000 1200.000\n", ausgabe);
    }

    [Fact]
    public void LoeschenUndUmnummerieren()
    {
        // Renumbering 3 to 1 is refused because 1 still exists, so the next answer, 30, is taken
        // instead.
        string ausgabe = Starten("1 1 1\n2 2 2\n3 3 3\n", "Aktion", "Löschen von Punkten", "2", "",
            "Aktion", "Umnummerieren von Punkten", "3", "1", "30", "", "Aktion", "Koordinatenverzeichnis");
        Assert.Contains("Punkt 2 gelöscht", ausgabe);
        Assert.Contains("Punkt 1 schon vorhanden\n> Neue Punktnummer", ausgabe);
        Assert.Contains("Punkt 3 -> 30", ausgabe);
        Assert.Contains("1 1.000 1.000\n30 3.000 3.000\n2 Punkte\n", ausgabe);
    }

    [Fact]
    public void AnzeigenFreierPunkte()
    {
        // Numbers 1 to 7, 10, 20 and 21 leave the gaps 8–9 and 11–19; everything above the highest
        // number 21 is free and shown as "ab 22".
        string punkte = string.Concat(new[] { 1, 2, 3, 4, 5, 6, 7, 10, 20, 21 }.Select(nr => $"{nr} 0 0\n"));
        Assert.Contains("Freie Punktnummern: 8-9, 11-19, ab 22\n", Starten(punkte, "Aktion", "Anzeigen freier Punkte"));
    }

    [Fact]
    public void ProtokollAnzeigen()
    {
        string ausgabe = Starten(Konsole.Punkte, "Aktion", "Anzeigen einzelner Punkte", "3", "", "Aktion", "Protokoll anzeigen");
        // The protocol repeats the action name, each prompt with its answer and the result line,
        // in the same form that NeustartNurNachJa expects in t.lst.
        Assert.Contains("Anzeigen einzelner Punkte\nPunktnummer? 3\n3 1100.000 1100.000\nPunktnummer? \n", ausgabe);
        Assert.Contains("== Protokoll anzeigen ==\n[1] zurück\n", ausgabe);
    }

    [Fact]
    public void EingabenBearbeitenNeustartMitJaVerwerfenMitNein()
    {
        // t.akt holds the action name followed by indented "prompt? answer" lines.
        string alt = "Eingabe von Festpunkten\n  Punktnummer? 1\n  Y? 1000\n  X? 1000\n";
        string[] neu = ["Eingabe von Festpunkten", "  Punktnummer? 1", "  Y? 1234", "  X? 1000"];
        // Each answer gets its own fresh folder, so both branches start from the same files.
        foreach (string antwort in new[] { "Nein", "Ja" })
        {
            string ordner = Konsole.Ordner("1 1000 1000\n");
            File.WriteAllText(Konsole.Datei(ordner, "t.akt"), alt);
            // "." ends the multi-line text input; "zurück" leaves the edit menu, which then asks
            // whether to apply the changes.
            string ausgabe = Konsole.Starten(ordner, ["1", "t", "Aktion", "Eingaben bearbeiten", "Text bearbeiten", .. neu, ".", "zurück", antwort]);
            Assert.Contains("Änderungen übernehmen? [Ja/Nein]", ausgabe);
            // Only Ja replays the edited inputs, giving point 1 the Y value 1234; with Nein both
            // files keep their old content.
            Assert.Equal(antwort == "Ja" ? "1 1234 1000\n" : "1 1000 1000\n", File.ReadAllText(Konsole.Datei(ordner, "t.vdat")));
            Assert.Equal(antwort == "Ja" ? string.Join("\n", neu) + "\n" : alt, File.ReadAllText(Konsole.Datei(ordner, "t.akt")));
        }
    }

    [Fact]
    public void NeustartNurNachJa()
    {
        foreach (string antwort in new[] { "Nein", "Ja" })
        {
            string ordner = Konsole.Ordner("1 1000 1000\n");
            // The recorded point 2 is not in t.vdat, so it can only appear through the replay.
            File.WriteAllText(Konsole.Datei(ordner, "t.akt"), "Eingabe von Festpunkten\n  Punktnummer? 2\n  Y? 5\n  X? 6\n");
            Assert.Contains("Projekt t neu starten? [Ja/Nein]", Konsole.Starten(ordner, "1", "t", "Aktion", "Neustart", antwort));
            // With Ja, t.vdat is rebuilt from t.akt alone, so the old point 1 disappears.
            Assert.Equal(antwort == "Ja" ? "2 5 6\n" : "1 1000 1000\n", File.ReadAllText(Konsole.Datei(ordner, "t.vdat")));
            // The replay writes unindented prompts, the result line and the final empty prompt to
            // t.lst; with Nein, t.lst stays as empty as Konsole.Ordner created it.
            Assert.Equal(antwort == "Ja" ? "Eingabe von Festpunkten\nPunktnummer? 2\nY? 5\nX? 6\n2 5.000 6.000\nPunktnummer? \n" : "",
                File.ReadAllText(Konsole.Datei(ordner, "t.lst")));
        }
    }
}
