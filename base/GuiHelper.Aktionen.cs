/*
 * Carries out the surveying calculations on the points in _Punkte. Aktionen read their inputs
 * through the prompt helpers, and store results through Neupunkt or print them through Ergebnis.
 * Points are complex numbers, so multiplying by a unit complex turns a direction, and dividing by
 * a line's vector moves a point into that line's frame. Static helpers convert between gon and
 * radians, normalize angles and intersect lines. Helmert does the least-squares fit shared by
 * Koordinaten Transformation and Freie Stationierung. Every Aktion is wrapped by AktionAsync,
 * which logs it and writes the points when it ends or an empty required answer cuts it short.
 */
using System.Numerics;

namespace CaldeLor.Vdat.Base;

/// <summary>
/// The Aktionen: point actions and calculations, each named by its menu text. Directions and angles
/// are in gon.
/// </summary>
public partial class GuiHelper
{
    /// <summary>
    /// Converts radians to gon, with π equal to 200 gon: π/2 rad times Rho gives 100 gon, and
    /// dividing by Rho goes back.
    /// </summary>
    private const double Rho = 200 / Math.PI;

    /// <summary>
    /// Maps any angle into [0, 400). The second modulo is needed because C# % keeps the sign: -50
    /// gives -50 % 400 = -50, then (-50 + 400) % 400 = 350, while 450 gives 50.
    /// </summary>
    private static double Norm(double gon) => (gon % 400 + 400) % 400;

    /// <summary>
    /// Bearing in gon from one point to another, taken as the phase of their difference. Coincident
    /// points give a zero difference, whose phase is 0.
    /// </summary>
    private static double Richtungswinkel(Complex von, Complex nach) => Norm((nach - von).Phase * Rho);

    /// <summary>
    /// A vector of the given length at the given bearing. Multiplying a point difference by
    /// Polar(1, g) adds g to its bearing, which the Aktionen use to turn directions.
    /// </summary>
    private static Complex Polar(double strecke, double gon) => Complex.FromPolarCoordinates(strecke, gon / Rho);

    /// <summary>
    /// Adds the values starting from zero, so an empty sequence gives Complex.Zero.
    /// </summary>
    private static Complex Summe(IEnumerable<Complex> werte) => werte.Aggregate(Complex.Zero, Complex.Add);

    /// <summary>The intersection of the lines a + s·da and b + u·db, null when they are parallel.</summary>
    private static Complex? Schnitt(Complex a, Complex da, Complex b, Complex db)
    {
        // n is the cross product of the two directions (up to a common sign); it is zero when they
        // are parallel.
        double n = (da * Complex.Conjugate(db)).Imaginary;
        // The threshold scales with both lengths, so the test compares the sine of the angle
        // between the lines with 1e-12, whatever their size.
        if (Math.Abs(n) < 1e-12 * da.Magnitude * db.Magnitude) return null;
        // s is the ratio of two cross products with the same sign convention. Example: a = 0, da =
        // 1, b = 1 + i, db = i give n = -1 and a numerator of -1, so s = 1 and the intersection is
        // 1 (X = 1, Y = 0).
        return a + da * ((b - a) * Complex.Conjugate(db)).Imaginary / n;
    }

    /// <summary>
    /// 4-parameter Helmert transformation Ziel = z0 + c·Quelle by least squares; prints its
    /// parameters and the residuals.
    /// </summary>
    private (Complex C, Complex Z0) Helmert(List<(int Nr, Complex Quelle, Complex Ziel)> paare, string winkel, bool mitUrsprung)
    {
        // Centroids of source and target. The fit uses coordinates reduced to them, which makes
        // the scale-rotation c independent of the shift.
        Complex qm = Summe(paare.Select(p => p.Quelle)) / paare.Count, zm = Summe(paare.Select(p => p.Ziel)) / paare.Count;
        // Least-squares complex factor Σ z'·conj(q') / Σ|q'|² over reduced coordinates. It needs
        // at least two different source points, or the denominator is zero. Example: sources 0 and
        // 1 with targets 10 and 10 + i give q' = ∓0.5 and z' = ∓0.5i, so c = 0.5i / 0.5 = i: scale
        // 1, rotation 100 gon.
        Complex c = Summe(paare.Select(p => (p.Ziel - zm) * Complex.Conjugate(p.Quelle - qm)))
            / paare.Sum(p => Math.Pow((p.Quelle - qm).Magnitude, 2));
        // The shift maps the source centroid onto the target centroid; in the example z0 = 10 +
        // 0.5i − i·0.5 = 10.
        Complex z0 = zm - c * qm;
        Ergebnis($"Maßstab: {Text(c.Magnitude, 6)}", $"{winkel}: {Text(Norm(c.Phase * Rho), 4)}");
        if (mitUrsprung) Ergebnis($"Y0: {Text(z0.Imaginary)}", $"X0: {Text(z0.Real)}");
        foreach (var (nr, quelle, ziel) in paare)
        {
            // Residual is target minus transformed source. With exactly two pairs the fit is exact
            // and every residual is zero.
            Complex v = ziel - z0 - c * quelle;
            Ergebnis($"{nr} vY {Text(v.Imaginary)} vX {Text(v.Real)}");
        }
        return (c, z0);
    }

    public Task EingabeVonFestpunktenAsync() => AktionAsync("Eingabe von Festpunkten", async () =>
    {
        // Loops until an empty number, and a number already in use is overwritten. Arguments are
        // evaluated left to right, so Y is asked before X; an empty Y or X ends the Aktion through
        // Pflicht.
        while (await NummerAsync("Punktnummer") is int nr)
            Neupunkt(nr, Punkt(await ZahlAsync("Y"), await ZahlAsync("X")));
    });

    public Task AnzeigenEinzelnerPunkteAsync() => AktionAsync("Anzeigen einzelner Punkte", async () =>
    {
        while (await NummerAsync("Punktnummer", true) is int nr) Ergebnis(Zeile(nr));
    });

    public Task LoeschenVonPunktenAsync() => AktionAsync("Löschen von Punkten", async () =>
    {
        // Only existing numbers are accepted, so Remove finds its point.
        while (await NummerAsync("Punktnummer", true) is int nr)
        {
            _Punkte.Remove(nr);
            Ergebnis($"Punkt {nr} gelöscht");
        }
    });

    public Task UmnummerierenVonPunktenAsync() => AktionAsync("Umnummerieren von Punkten", async () =>
    {
        while (await NummerAsync("Alte Punktnummer", true) is int alt)
        {
            // The new number must be free, so it can never equal the old one. An empty answer ends
            // the Aktion and keeps the earlier renumberings.
            int neu = Pflicht(await NummerAsync("Neue Punktnummer", false));
            // Copies before removing, so the coordinates move to the new key unchanged.
            _Punkte[neu] = _Punkte[alt];
            _Punkte.Remove(alt);
            Ergebnis($"Punkt {alt} -> {neu}");
        }
    });

    public Task KoordinatenverzeichnisAsync() => AktionAsync("Koordinatenverzeichnis", () =>
    {
        // Keys come in ascending order because _Punkte is sorted; a count line follows them.
        Ergebnis([.. _Punkte.Keys.Select(Zeile), $"{_Punkte.Count} Punkte"]);
        return Task.CompletedTask;
    });

    public Task KleinpunktberechnungAsync() => AktionAsync("Kleinpunktberechnung", async () =>
    {
        Complex a = await PunktAsync("Anfangspunkt"), e = await PunktAsync("Endpunkt");
        // An empty measured distance falls back to the computed one, which gives scale 1.
        double gerechnet = (e - a).Magnitude, gemessen = await ZahlOderLeerAsync("Gemessene Strecke") ?? gerechnet;
        Ergebnis($"Gerechnete Strecke: {Text(gerechnet)}", $"Gemessene Strecke: {Text(gemessen)}", $"Maßstab: {Text(gerechnet / gemessen, 6)}");
        // Abscissa along A→E, ordinate to its right (+i), both scaled by computed/measured.
        Complex m = (e - a) / gemessen;
        // Example: A = 0 and E = 100i (100 m east) with a measured 100 give m = i. Abscissa 30 and
        // ordinate 5 then give i·(30 + 5i) = −5 + 30i, that is Y = 30 and X = −5, 5 m right of the
        // eastward line.
        while (await NummerAsync("Punktnummer") is int nr)
            Neupunkt(nr, a + m * new Complex(await ZahlAsync("Abszisse"), await ZahlAsync("Ordinate")));
    });

    public Task UmformungAufMessungslinieAsync() => AktionAsync("Umformung auf Messungslinie", async () =>
    {
        Complex a = await PunktAsync("Anfangspunkt"), e = await PunktAsync("Endpunkt");
        while (await NummerAsync("Punktnummer", true) is int nr)
        {
            // Dividing by (e − a) moves the point into the line's frame in units of its length,
            // and the factor turns that into metres, with no measured scale. With A = 0 and E =
            // 100i, −5 + 30i gives (0.3 + 0.05i)·100: abscissa 30, ordinate 5, the inverse of the
            // Kleinpunkt example.
            Complex ao = (_Punkte[nr] - a) / (e - a) * (e - a).Magnitude;
            Ergebnis($"{nr} Abszisse {Text(ao.Real)} Ordinate {Text(ao.Imaginary)}");
        }
    });

    public Task GeradenschnittAsync() => AktionAsync("Geradenschnitt", async () =>
    {
        Complex a1 = await PunktAsync("Gerade 1 Anfangspunkt"), e1 = await PunktAsync("Gerade 1 Endpunkt");
        Complex a2 = await PunktAsync("Gerade 2 Anfangspunkt"), e2 = await PunktAsync("Gerade 2 Endpunkt");
        // The number is asked and recorded before the calculation, so it is consumed even when the
        // lines turn out to be parallel.
        int nr = await NeupunktAsync("Neupunktnummer");
        // The lines are unbounded, so the intersection may lie outside both segments.
        if (Schnitt(a1, e1 - a1, a2, e2 - a2) is Complex s) Neupunkt(nr, s);
        else Ergebnis("Die Geraden sind parallel");
    });

    public Task FlaechenberechnungAsync() => AktionAsync("Flächenberechnung", async () =>
    {
        var punkte = new List<Complex>();
        while (await NummerAsync("Punktnummer", true) is int nr) punkte.Add(_Punkte[nr]);
        if (punkte.Count < 3)
        {
            Ergebnis("Mindestens 3 Punkte");
            return;
        }
        // Shoelace formula: Im(conj(p)·q) is p.X·q.Y − p.Y·q.X, and the modulo pairs the last
        // point with the first. The sign follows the order of the points, hence the absolute
        // value. Example: 0, 1, 1 + i, i give 0 + 0.5 + 0.5 + 0 = 1 and a perimeter of 4.
        double flaeche = 0, umfang = 0;
        for (int i = 0; i < punkte.Count; i++)
        {
            Complex p = punkte[i], q = punkte[(i + 1) % punkte.Count];
            flaeche += (Complex.Conjugate(p) * q).Imaginary / 2;
            umfang += (q - p).Magnitude;
        }
        Ergebnis($"Fläche: {Text(Math.Abs(flaeche))} m²", $"Umfang: {Text(umfang)} m");
    });

    public Task KoordinatentransformationAsync() => AktionAsync("Koordinaten Transformation", async () =>
    {
        var paare = new List<(int, Complex, Complex)>();
        // Each identical point pairs its local coordinates with target-system coordinates typed
        // in, Y before X.
        while (await NummerAsync("Identischer Punkt", true) is int nr)
            paare.Add((nr, _Punkte[nr], Punkt(await ZahlAsync("Y im Zielsystem"), await ZahlAsync("X im Zielsystem"))));
        if (paare.Count < 2)
        {
            Ergebnis("Mindestens 2 identische Punkte");
            return;
        }
        // c and z0 map local coordinates into the target system. Each point transformed afterwards
        // gets its own number and overwrites any point stored under it.
        var (c, z0) = Helmert(paare, "Drehwinkel", true);
        while (await NummerAsync("Umzuformender Punkt", true) is int nr)
            Neupunkt(await NeupunktAsync("Neue Punktnummer"), z0 + c * _Punkte[nr]);
    });

    public Task PolaraufnahmeAsync() => AktionAsync("Polaraufnahme", async () =>
    {
        Complex s = await PunktAsync("Standpunkt"), r = await PunktAsync("Anschlusspunkt");
        // The orientation as a unit vector: t(S→R) less the direction read to R.
        Complex o = (r - s) / (r - s).Magnitude * Polar(1, -await ZahlAsync("Richtung zum Anschlusspunkt"));
        while (await NummerAsync("Punktnummer") is int nr)
        {
            // Read into a local first so that the direction is asked before the distance; passing
            // both awaits straight to Polar would ask for the distance first.
            double richtung = await ZahlAsync("Richtung");
            Neupunkt(nr, s + o * Polar(await ZahlAsync("Strecke"), richtung));
        }
    });

    public Task PolarabsteckungAsync() => AktionAsync("Polarabsteckung", async () =>
    {
        Complex s = await PunktAsync("Standpunkt"), r = await PunktAsync("Anschlusspunkt");
        while (await NummerAsync("Punktnummer", true) is int nr)
        {
            // Gives the direction as it would read with the instrument set to zero on R. Example:
            // t(S→R) = 350 and t(S→P) = 50 give −300, normalized to 100.
            double richtung = Norm(Richtungswinkel(s, _Punkte[nr]) - Richtungswinkel(s, r));
            Ergebnis($"{nr} Richtung {Text(richtung, 4)} Strecke {Text((_Punkte[nr] - s).Magnitude)}");
        }
    });

    public Task BogenschlagAsync() => AktionAsync("Bogenschlag", async () =>
    {
        Complex p1 = await PunktAsync("Punkt 1"), p2 = await PunktAsync("Punkt 2");
        double s1 = await ZahlAsync("Strecke von Punkt 1"), s2 = await ZahlAsync("Strecke von Punkt 2");
        int nr = await NeupunktAsync("Neupunktnummer");
        // a is the distance from P1 along P1→P2 to the common chord, and h2 is the squared
        // half-chord. Example: d = 10, s1 = 6 and s2 = 8 give a = 72 / 20 = 3.6 and h2 = 36 −
        // 12.96 = 23.04, so h = 4.8.
        double d = (p2 - p1).Magnitude, a = (s1 * s1 - s2 * s2 + d * d) / (2 * d), h2 = s1 * s1 - a * a;
        // Coincident centres or circles that do not meet give no point. Of the two intersections,
        // only the one to the right of P1→P2 (+i) is stored.
        if (d == 0 || h2 < 0) Ergebnis("Kein Schnittpunkt");
        else Neupunkt(nr, p1 + (p2 - p1) / d * new Complex(a, Math.Sqrt(h2)));
    });

    public Task SchnittKreisGeradeAsync() => AktionAsync("Schnitt Kreis/Gerade", async () =>
    {
        Complex m = await PunktAsync("Kreismittelpunkt");
        double r = await ZahlAsync("Radius");
        Complex a = await PunktAsync("Geradenanfangspunkt"), e = await PunktAsync("Geradenendpunkt");
        // f: the centre in the line's frame, Real along anfang→ende, Imaginary across it.
        Complex u = (e - a) / (e - a).Magnitude, f = (m - a) / u;
        // f.Imaginary is the centre's distance from the line, so h2 is the squared half-chord
        // along it.
        double h2 = r * r - f.Imaginary * f.Imaginary;
        if (h2 < -1e-6)
        {
            Ergebnis("Kein Schnittpunkt");
            return;
        }
        // A half-chord within 1e-6 of zero counts as a tangent and gives one point; otherwise
        // there are two, each with its own number prompt. Example: A = 0, E = 10, centre 5 + 3i
        // and radius 5 give f = 5 + 3i, h = 4, and points at X = 1 and X = 9.
        double h = h2 > 1e-6 ? Math.Sqrt(h2) : 0;
        foreach (double s in h == 0 ? new[] { f.Real } : new[] { f.Real - h, f.Real + h })
            Neupunkt(await NeupunktAsync("Neupunktnummer"), a + u * s);
    });

    public Task PolygonzugAsync() => AktionAsync("Polygonzug", async () =>
    {
        Complex a = await PunktAsync("Anfangspunkt"), ra = await PunktAsync("Anschlusspunkt am Anfang");
        Complex e = await PunktAsync("Endpunkt"), re = await PunktAsync("Anschlusspunkt am Ende");
        List<double> winkel = [], strecken = [];
        List<int?> nummern = [];
        // For n legs the loop reads n angles, n distances and n numbers, the last of them null.
        // With the closing angle, winkel holds n + 1 entries, and at least one leg is always read.
        do
        {
            winkel.Add(await ZahlAsync("Brechungswinkel"));
            strecken.Add(await ZahlAsync("Strecke"));
            nummern.Add(await NummerAsync("Punktnummer des nächsten Punktes"));
        } while (nummern[^1] != null);
        winkel.Add(await ZahlAsync("Brechungswinkel am Endpunkt"));
        // Each bearing is the one before, turned back by 200, plus the angle: the closing bearing
        // t(A→RA) + Σβ + 200·n should be t(E→RE).
        double fb = Norm(Richtungswinkel(e, re) - Richtungswinkel(a, ra) - winkel.Sum() - 200 * strecken.Count + 200) - 200;
        // Starting at t(A→RA) − 200 makes the first leg's bearing t(A→RA) + β1.
        double t = Richtungswinkel(a, ra) - 200, laenge = strecken.Sum();
        List<Complex> seiten = [];
        for (int i = 0; i < strecken.Count; i++)
        {
            // Each angle gets an equal share of fβ; the share of the closing angle is never used
            // for coordinates. Example: two legs and fβ = 0.003 add 0.001 to each angle.
            t += 200 + winkel[i] + fb / winkel.Count;
            seiten.Add(Polar(strecken[i], t));
        }
        // Linear misclosure: the vector still missing between A plus the computed legs and E.
        Complex f = e - a - Summe(seiten);
        Ergebnis($"fβ: {Text(fb, 4)}", $"fy: {Text(f.Imaginary)}", $"fx: {Text(f.Real)}", $"fs: {Text(f.Magnitude)}", $"Länge: {Text(laenge)}");
        Complex p = a;
        for (int i = 0; i < nummern.Count - 1; i++)
        {
            // Each leg takes a share of f in proportion to its length, so after all legs p would
            // equal E. The loop stops one leg short because the last leg ends at E, so a
            // single-leg traverse stores no point.
            p += seiten[i] + f * strecken[i] / laenge;
            Neupunkt(nummern[i]!.Value, p);
        }
    });

    public Task FreieStationierungAsync() => AktionAsync("Freie Stationierung", async () =>
    {
        // Points measured from the station become local points around the origin and are fitted
        // onto their grid coordinates. The fitted rotation, printed as Orientierung, is the grid
        // bearing of the reading zero.
        var paare = new List<(int, Complex, Complex)>();
        while (await NummerAsync("Zielpunkt", true) is int nr)
        {
            // Read before the distance to keep the prompt order, as in Polaraufnahme.
            double richtung = await ZahlAsync("Richtung");
            paare.Add((nr, Polar(await ZahlAsync("Strecke"), richtung), _Punkte[nr]));
        }
        if (paare.Count < 2)
        {
            Ergebnis("Mindestens 2 Zielpunkte");
            return;
        }
        // The station is the image of the local origin.
        Complex station = Helmert(paare, "Orientierung", false).Z0;
        Neupunkt(await NeupunktAsync("Standpunktnummer"), station);
    });

    public Task RueckwaertsschnittAsync() => AktionAsync("Rückwärtsschnitt", async () =>
    {
        Complex a = await PunktAsync("Zielpunkt 1");
        double ra = await ZahlAsync("Richtung 1");
        Complex b = await PunktAsync("Zielpunkt 2");
        double rb = await ZahlAsync("Richtung 2");
        Complex c = await PunktAsync("Zielpunkt 3");
        double rc = await ZahlAsync("Richtung 3");
        int nr = await NeupunktAsync("Standpunktnummer");
        // Cassini: c1 and c2 lie opposite Zielpunkt 2 on the circles through 1, 2 and 2, 3 and the
        // station, which is the foot of the perpendicular from Zielpunkt 2 to the line c1–c2.
        Complex c1 = a + Complex.ImaginaryOne / Math.Tan((rb - ra) / Rho) * (b - a);
        // Same construction from Zielpunkt 3, using the angle between directions 2 and 3.
        Complex c2 = c - Complex.ImaginaryOne / Math.Tan((rc - rb) / Rho) * (b - c);
        // The station is c1 plus the projection of b − c1 onto d. Re((b − c1)·conj(d)) is the dot
        // product, and dividing by |d|² gives the fraction along d.
        Complex d = c2 - c1;
        // When the station lies on the circle through the three targets, c1 and c2 coincide and
        // there is no line c1–c2.
        if (d.Magnitude < 1e-6) Ergebnis("Keine Lösung (gefährlicher Kreis)");
        else Neupunkt(nr, c1 + d * ((b - c1) * Complex.Conjugate(d)).Real / (d.Magnitude * d.Magnitude));
    });

    public Task VorwaertsschnittAsync() => AktionAsync("Vorwärtsschnitt", async () =>
    {
        Complex a = await PunktAsync("Punkt A"), b = await PunktAsync("Punkt B");
        double rab = await ZahlAsync("Richtung in A nach B"), ran = await ZahlAsync("Richtung in A zum Neupunkt");
        double rba = await ZahlAsync("Richtung in B nach A"), rbn = await ZahlAsync("Richtung in B zum Neupunkt");
        // Turning A→B by (ran − rab) gives the ray from A, and turning B→A by (rbn − rba) gives
        // the ray from B; parallel rays give no point. The number is asked before the calculation.
        int nr = await NeupunktAsync("Neupunktnummer");
        // Each ray is the base line turned by the angle between the two directions read.
        if (Schnitt(a, (b - a) * Polar(1, ran - rab), b, (a - b) * Polar(1, rbn - rba)) is Complex n) Neupunkt(nr, n);
        else Ergebnis("Kein Schnittpunkt");
    });
}
