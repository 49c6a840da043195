using System.Diagnostics;
using Xunit;

namespace CaldeLor.Vdat.Tests;

/// <summary>Runs the program from its start, the console host, with a script on standard input.</summary>
internal static class Konsole
{
    public const string Punkte = "1 1000 1000\n2 1100 1000\n3 1100 1100\n4 1000 1100\n5 1050 1200\n6 900 1030\n7 1100 1030\n";

    /// <summary>A fresh working folder; with points, the project C:/t holds them.</summary>
    public static string Ordner(string? punkte = null)
    {
        string ordner = Directory.CreateTempSubdirectory("vdat").FullName;
        if (punkte != null)
        {
            Directory.CreateDirectory(Path.Combine(ordner, "C:"));
            File.WriteAllText(Datei(ordner, "t.vdat"), punkte);
            File.WriteAllText(Datei(ordner, "t.akt"), "");
            File.WriteAllText(Datei(ordner, "t.lst"), "");
        }
        return ordner;
    }

    public static string Datei(string ordner, string name) => Path.Combine(ordner, "C:", name);

    public static string Starten(string ordner, params string[] zeilen)
    {
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = ordner, RedirectStandardInput = true, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "MauiConsoleHost.dll"));
        using Process prozess = Process.Start(start)!;
        prozess.StandardInput.Write(string.Concat(zeilen.Select(z => z + "\n")));
        prozess.StandardInput.Close();
        string ausgabe = prozess.StandardOutput.ReadToEnd();
        prozess.WaitForExit();
        Assert.Equal(0, prozess.ExitCode);
        return ausgabe;
    }

    /// <summary>
    /// Runs a calculation on the project t, then Neustart: each expected line is printed once by the
    /// calculation and once more by the replay of its recorded inputs.
    /// </summary>
    public static string Berechnen(string aktion, string[] eingaben, params string[] erwartet)
    {
        string ordner = Ordner(Punkte);
        // The points as entered, so that Neustart enters them again.
        File.WriteAllText(Datei(ordner, "t.akt"), "Eingabe von Festpunkten\n" + string.Concat(Punkte.Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Split(' ')).Select(p => $"  Punktnummer? {p[0]}\n  Y? {p[1]}\n  X? {p[2]}\n")));
        string ausgabe = Starten(ordner, ["1", "t", "Berechnung", aktion, .. eingaben, "Aktion", "Neustart", "Ja"]);
        foreach (string zeile in erwartet)
            Assert.Equal(2, ausgabe.Split('\n').Count(z => z == zeile));
        Assert.Contains($"\n{aktion}\n", File.ReadAllText(Datei(ordner, "t.akt")));
        Assert.Contains(erwartet[^1], File.ReadAllText(Datei(ordner, "t.lst")));
        return File.ReadAllText(Datei(ordner, "t.vdat"));
    }
}
