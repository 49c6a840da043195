/*
 * Runs each calculation on project t through Konsole.Berechnen, which afterwards replays the
 * recorded inputs with Neustart, so every expected line must appear exactly twice in the output.
 * The answers follow the calculation name in the order the calculation asks for them. A further
 * "Berechnung" plus the name starts a second run in the same session, usually one that hits an
 * error case such as parallel lines or too few points. Some tests also inspect the returned t.vdat
 * to see which new points were stored.
 */
using Xunit;

namespace CaldeLor.Vdat.Tests;

/// <summary>The calculations on the worked examples: points 1 to 7 of Konsole.Punkte.</summary>
public class BerechnungTests
{
    [Fact]
    public void Kleinpunktberechnung()
    {
        // Measured 99.990 against the computed 100 between points 1 and 2 gives the scale 100 /
        // 99.990 = 1.000100, so abscissa 30 becomes Y 1030.003 and ordinate -20 becomes X
        // 1020.002. The second run leaves the measured length empty and gets scale 1.000000.
        string punkte = Konsole.Berechnen("Kleinpunktberechnung", ["1", "2", "99.990", "10", "30", "-20", "11", "60", "5", "",
            "Berechnung", "Kleinpunktberechnung", "1", "2", "", "12", "0", "10", ""],
            "Maßstab: 1.000100", "10 1030.003 1020.002", "11 1060.006 994.999", "Maßstab: 1.000000", "12 1000.000 990.000");
        // The leading newline makes the match start at the beginning of a line in t.vdat.
        Assert.Contains("\n11 1060.006", punkte);
    }

    /// <summary>
    /// Relative to the line from 1 to 2, point 3 (1100, 1100) lies 100 along it and 100 to the
    /// negative side.
    /// </summary>
    [Fact]
    public void UmformungAufMessungslinie() => Konsole.Berechnen("Umformung auf Messungslinie", ["1", "2", "3", "5", ""],
        "3 Abszisse 100.000 Ordinate -100.000", "5 Abszisse 50.000 Ordinate -200.000");

    [Fact]
    public void Geradenschnitt()
    {
        string punkte = Konsole.Berechnen("Geradenschnitt", ["1", "3", "2", "5", "12", "Berechnung", "Geradenschnitt", "1", "2", "4", "3", "13"],
            "12 1080.000 1080.000", "Die Geraden sind parallel");
        Assert.DoesNotContain("\n13 ", punkte);
    }

    /// <summary>
    /// Square 1-2-3-4 (10000 m²) plus triangle 3-5-4 (5000 m²) gives 15000. The perimeter is 100 +
    /// 100 + 100 + 2 × 111.803 = 523.607. The second run with only two points is refused.
    /// </summary>
    [Fact]
    public void Flaechenberechnung() => Konsole.Berechnen("Flächenberechnung", ["1", "2", "3", "5", "4", "", "Berechnung", "Flächenberechnung", "1", "2", ""],
        "Fläche: 15000.000 m²", "Umfang: 523.607 m", "Mindestens 3 Punkte");

    /// <summary>
    /// 60, 80 and the base of 100 form a right triangle, so point 14 lies 36 along and 48 off the
    /// base; swapping the stations mirrors it to point 15. 30 + 40 &lt; 100 gives no intersection.
    /// </summary>
    [Fact]
    public void Bogenschlag() => Konsole.Berechnen("Bogenschlag", ["1", "2", "60", "80", "14", "Berechnung", "Bogenschlag", "2", "1", "80", "60", "15",
        "Berechnung", "Bogenschlag", "1", "2", "30", "40", "16"], "14 1036.000 952.000", "15 1036.000 1048.000", "Kein Schnittpunkt");

    [Fact]
    public void SchnittKreisGerade() => Konsole.Berechnen("Schnitt Kreis/Gerade",
        ["1", "50", "6", "7", "17", "18", "Berechnung", "Schnitt Kreis/Gerade", "1", "20", "6", "7"],
        "17 960.000 1030.000", "18 1040.000 1030.000", "Kein Schnittpunkt");

    /// <summary>
    /// 400 − 339.4863 = 60.5137, so the two rays are symmetric about the base 1–2 and meet above
    /// its midpoint, Y 1050.
    /// </summary>
    [Fact]
    public void Vorwaertsschnitt() => Konsole.Berechnen("Vorwärtsschnitt", ["1", "2", "0", "339.4863", "0", "60.5137", "20"], "20 1050.000 1070.000");

    /// <summary>
    /// A direction of 100 turns a quarter circle from the orientation toward 2; at 50 the distance
    /// of 100 splits into 70.711 on each axis.
    /// </summary>
    [Fact]
    public void Polaraufnahme() => Konsole.Berechnen("Polaraufnahme", ["1", "2", "0", "30", "100", "50", "31", "50", "100", ""],
        "30 1000.000 950.000", "31 1070.711 929.289");

    [Fact]
    public void Polarabsteckung() => Konsole.Berechnen("Polarabsteckung", ["1", "2", "3", "4", "5", ""],
        "3 Richtung 350.0000 Strecke 141.421", "4 Richtung 300.0000 Strecke 100.000", "5 Richtung 315.5958 Strecke 206.155");

    /// <summary>
    /// fs combines fy and fx: √(0.011² + 0.010²) ≈ 0.015.
    /// </summary>
    [Fact]
    public void Polygonzug() => Konsole.Berechnen("Polygonzug",
        ["1", "4", "3", "5", "120.4853", "63.256", "30", "129.5157", "84.853", "31", "129.5167", "63.240", "", "190.9671"],
        "fβ: -0.0015", "fy: -0.011", "fx: 0.010", "fs: 0.015", "Länge: 211.349", "30 1060.006 979.998", "31 1120.002 1040.002");

    /// <summary>
    /// Three identical points (1, 2 and 4) give residuals; the second run with one identical point
    /// is refused.
    /// </summary>
    [Fact]
    public void KoordinatenTransformation() => Konsole.Berechnen("Koordinaten Transformation",
        ["1", "5000", "6000", "2", "5000", "5900", "4", "5100.010", "6000", "", "3", "50", "5", "51", "",
            "Berechnung", "Koordinaten Transformation", "1", "5000", "6000", ""],
        "Maßstab: 1.000050", "Drehwinkel: 100.0016", "Y0: 3999.977", "X0: 7000.078", "1 vY -0.003 vX -0.003", "2 vY 0.000 vX 0.002",
        "4 vY 0.002 vX 0.000", "50 5100.005 5899.995", "51 5200.011 5949.995", "Mindestens 2 identische Punkte");

    /// <summary>
    /// Station 60 at 1040/1060 lies √(40² + 60²) = 72.111 from point 1, matching the first measured
    /// distance.
    /// </summary>
    [Fact]
    public void FreieStationierung() => Konsole.Berechnen("Freie Stationierung",
        ["1", "207.4334", "72.111", "2", "120.0000", "84.853", "3", "32.5666", "72.111", "", "60",
            "Berechnung", "Freie Stationierung", "1", "207.4334", "72.111", ""],
        "Maßstab: 1.000000", "Orientierung: 30.0000", "60 1040.000 1060.000", "Mindestens 2 Zielpunkte");

    /// <summary>
    /// The second run adds 37 to every direction and yields the same point, since only the angles
    /// between directions matter. The third run reports that no solution exists.
    /// </summary>
    [Fact]
    public void Rueckwaertsschnitt() => Konsole.Berechnen("Rückwärtsschnitt",
        ["1", "237.4334", "2", "150", "5", "4.5396", "61", "Berechnung", "Rückwärtsschnitt", "1", "274.4334", "2", "187", "5", "41.5396", "62",
            "Berechnung", "Rückwärtsschnitt", "1", "200", "2", "150", "3", "100", "63"],
        "61 1040.000 1060.000", "62 1040.000 1060.000", "Keine Lösung (gefährlicher Kreis)");
}
