/*
 * Checks the main menu of the console host through Konsole.Starten. The tests cover the title and
 * menu text; opening, creating, closing and deleting projects; the settings dialog with its
 * validation and vdat.ini; CLS and program exit; and recalling the last project on the next start.
 * Projects live in the "C:" subfolder that Konsole.Ordner creates, matching the default project
 * folder "C:/" in the settings output. Menu entries are chosen either by number or by their text.
 */
using Xunit;

namespace CaldeLor.Vdat.Tests;

public class HautmenueTests
{
    [Fact]
    public void StartZeigtHautmenueTitelUndLizenz()
    {
        string ausgabe = Konsole.Starten(Konsole.Ordner());
        // The licence line shows the current Environment.UserName.
        Assert.StartsWith($"VDAT 1.0.0\nLizensiert für {Environment.UserName}\n== Hautmenü ==\n"
            + "[1] Projekt öffnen/neu anlegen  [2] Projekt löschen  [3] Einstellungen  [4] CLS  [5] Programm beenden\n", ausgabe);
    }

    [Fact]
    public void ProjektNeuAnlegenSchliessenUndVorhandenesOeffnen()
    {
        string ordner = Konsole.Ordner(Konsole.Punkte);
        // p does not exist yet, so it is created and then closed; t already holds 7 points.
        string ausgabe = Konsole.Starten(ordner, "1", "p", "Projekt schließen", "1", "t");
        Assert.Contains("Projekt p neu angelegt\n== Projekt p ==\n[1] Berechnung  [2] Aktion  [3] Projekt schließen\n", ausgabe);
        Assert.Contains("Projekt p geschlossen\n== Hautmenü ==", ausgabe);
        Assert.Contains("Projekt t geöffnet (7 Punkte)\n== Projekt t ==", ausgabe);
        // A new project gets its .vdat, .akt and .lst files.
        Assert.All(new[] { "p.vdat", "p.akt", "p.lst" }, name => Assert.True(File.Exists(Konsole.Datei(ordner, name))));
    }

    [Fact]
    public void ProjektUeberOrdnerUndDateiauswahlOeffnen()
    {
        string ordner = Konsole.Ordner(Konsole.Punkte), unter = Directory.CreateDirectory(Path.Combine(ordner, "unter")).FullName;
        // "-" makes the next answer a folder that becomes the default of the name prompt, while
        // "!" takes a file path. The final "/fehlt/x" fails with a message naming the missing
        // folder.
        string ausgabe = Konsole.Starten(ordner, "1", "-", unter, Path.Combine(unter, "q"), "Projekt schließen",
            "1", "!", Konsole.Datei(ordner, "t.vdat"), "Projekt schließen", "1", "/fehlt/x");
        Assert.Contains($"Projektname? [{unter}]", ausgabe);
        Assert.True(File.Exists(Path.Combine(unter, "q.vdat")));
        Assert.Contains("Projekt t geöffnet (7 Punkte)", ausgabe);
        Assert.EndsWith("Verzeichnis /fehlt nicht vorhanden\n", ausgabe);
    }

    [Fact]
    public void ProjektLoeschenNurNachJa()
    {
        string ordner = Konsole.Ordner(Konsole.Punkte), datei = Konsole.Datei(ordner, "t.vdat");
        // Nein keeps the file; Ja removes every t.* file.
        Assert.Contains("Projekt t löschen? [Ja/Nein]", Konsole.Starten(ordner, "Projekt löschen", datei, "Nein"));
        Assert.True(File.Exists(datei));
        Assert.Contains("Projekt t gelöscht", Konsole.Starten(ordner, "Projekt löschen", datei, "Ja"));
        Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(datei)!, "t.*"));
    }

    [Fact]
    public void EinstellungenPruefenUndSpeichern()
    {
        string ordner = Konsole.Ordner();
        // The first Editieren gets a missing folder and 9 decimal places, both rejected; the
        // second sets the folder and 5 places.
        string ausgabe = Konsole.Starten(ordner, "Einstellungen", "Anzeigen", "Editieren", "/fehlt", "9", "Editieren", ordner, "5", "zurück");
        Assert.Contains("Projektverzeichnis: C:/\nNachkommastellen: 3\nLetztes Projekt: \n", ausgabe);
        Assert.Contains("> Projektverzeichnis [C:/]", ausgabe);
        Assert.Contains("Verzeichnis /fehlt nicht vorhanden", ausgabe);
        Assert.Contains("'9' ist keine ganze Zahl von 0 bis 8", ausgabe);
        Assert.Contains($"Projektverzeichnis: {ordner}\nNachkommastellen: 5\n", ausgabe);
        Assert.EndsWith("== Hautmenü ==\n[1] Projekt öffnen/neu anlegen  [2] Projekt löschen  [3] Einstellungen  [4] CLS  [5] Programm beenden\n", ausgabe);
        // vdat.ini is written into the "C:" subfolder as key=value lines.
        Assert.Equal($"Projektverzeichnis={ordner}\nNachkommastellen=5\nLetztesProjekt=\n", File.ReadAllText(Konsole.Datei(ordner, "vdat.ini")));
    }

    [Fact]
    public void ClsBeendenUndLetztesProjektBeimNaechstenStart()
    {
        string ordner = Konsole.Ordner(Konsole.Punkte);
        string ausgabe = Konsole.Starten(ordner, "1", "t", "Projekt schließen", "CLS", "Programm beenden", "Einstellungen");
        // The output ends with the cursor-home and clear-screen escape sequence, and the trailing
        // "Einstellungen" produces nothing after it.
        Assert.EndsWith("\e[H\e[2J", ausgabe);
        // A new start in the same folder offers the last opened project's full path as the
        // default.
        Assert.Contains($"Projektname? [{Konsole.Datei(ordner, "t.vdat")}]", Konsole.Starten(ordner, "1"));
    }
}
