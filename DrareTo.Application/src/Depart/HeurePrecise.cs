using System.Globalization;

namespace DrareTo.Application.Depart;

/// <summary>Heures de départ au millième de seconde, saisie masquée façon montre de sport.</summary>
public static class HeurePrecise
{
    /// <summary>Nombre maximal de chiffres après la seconde (millièmes).</summary>
    private const int Decimales = 3;

    /// <summary>Saisie « 10:05:30 » (h:m:s) ou « 10:05:30.500 » → un <see cref="TimeSpan"/> borné sur 24 heures.</summary>
    public static bool TryAnalyser(string? texte, out TimeSpan heure)
    {
        heure = default;
        // Commas and dots both become colons, so "10:05:30,5" and "10:05:30.5" split alike; a text
        // like "10.05.30" is therefore read as h:m:s too.
        var net = (texte ?? string.Empty).Trim().Replace(',', ':').Replace('.', ':');
        if (net.Length is 0) { return false; }
        var morceaux = net.Split(':', StringSplitOptions.RemoveEmptyEntries);
        // Two pieces are m:s with hours at zero, three are h:m:s and four add the fraction; one
        // piece or five are refused.
        if (morceaux.Length is < 2 or > 4) { return false; }
        // NumberStyles.None below would refuse signs anyway, but this check also turns away
        // non-ASCII digits that char.IsDigit would accept.
        if (morceaux.Any(p => !p.All(char.IsAsciiDigit))) { return false; }     // pas de « 1e2 », ni de signe
        // A fraction longer than three digits is refused rather than rounded, so "30.5001" fails.
        if (morceaux is [_, _, _, _] q && q[3].Length > Decimales) { return false; }
        var valeurs = new int[morceaux.Length];
        for (var i = 0; i < morceaux.Length; i++)
        {
            if (!int.TryParse(morceaux[i], NumberStyles.None, CultureInfo.InvariantCulture, out valeurs[i])) { return false; }
        }
        var (h, m, s) = morceaux.Length is 2 ? (0, valeurs[0], valeurs[1]) : (valeurs[0], valeurs[1], valeurs[2]);
        // « 5 » = 500 ms (et non 5 ms) : on complète les chiffres manquants à droite.
        var millisecondes = morceaux.Length is 4 ? valeurs[3] * (int)Math.Pow(10, Decimales - morceaux[3].Length) : 0;
        // Minutes are capped at 59 even in the m:s form, so "75:00" is refused, not read as
        // 1:15:00.
        if (h > 23 || m > 59 || s > 59) { return false; }
        // With at most 999 ms and 23:59:59, the result always stays below one day.
        heure = new TimeSpan(0, h, m, s, millisecondes);
        return true;
    }

    /// <summary>Forme « HH:MM:SS.mmm » telle qu'affichée dans la zone de saisie, au fil de la frappe.</summary>
    public static string Masquer(string? saisie)
    {
        // Everything but ASCII digits is dropped, so separators the user types are ignored and
        // rebuilt from position.
        var chiffres = new string((saisie ?? string.Empty).Where(char.IsAsciiDigit).ToArray());
        // Nine digits is the longest form: two each for hours, minutes, seconds plus three for the
        // fraction.
        if (chiffres.Length > 2 + 2 + 2 + Decimales) { chiffres = chiffres[..9]; }
        if (chiffres.Length is 0) { return string.Empty; }
        var parties = new List<string>();
        for (var i = 0; i < Math.Min(chiffres.Length, 6); i += 2)
        {
            // The last group may hold one digit while typing, e.g. "10053" gives "10:05:3".
            parties.Add(chiffres.Substring(i, Math.Min(2, chiffres.Length - i)));
        }
        var principal = string.Join(":", parties);
        // Example: "100530500" gives "10:05:30.500"; seven digits give "10:05:30.5".
        return chiffres.Length > 6 ? principal + "." + chiffres[6..] : principal;
    }

    /// <summary>« HH:MM:SS.mmm » — forme du catalogue et des fichiers d'export.</summary>
    public static string Formater(TimeSpan heure)
        => string.Create(CultureInfo.InvariantCulture, $"{heure.Hours:00}:{heure.Minutes:00}:{heure.Seconds:00}.{heure.Milliseconds:000}");

    /// <summary>L'écart d'un coureur sur son devancier.</summary>
    /// <remarks>
    /// « +03:04.562 » sous l'heure, et non « 00:03:04.562 » ; au-delà, la durée entière précédée du « + ».
    /// Un écart nul ou négatif donne une chaîne vide.
    /// </remarks>
    public static string FormaterEcart(TimeSpan ecart)
    {
        // Zero or negative gaps give an empty string, so the leader shows no gap.
        if (ecart <= TimeSpan.Zero) { return string.Empty; }
        var plein = FormaterDuree(ecart);
        // Under an hour the "HH:" prefix is cut, e.g. 184.562 s gives "+03:04.562"; from one hour
        // up the full duration is kept.
        return $"+{(ecart.TotalHours < 1 ? plein[3..] : plein)}";
    }

    /// <summary>
    /// Écart au <paramref name="format"/> des minutes donné, précédé des heures entières dès une
    /// heure : 1 h 2 min 5 s au format « mm\:ss » donne « 1:02:05 », 2 min 5 s donne « 02:05 ».
    /// </summary>
    public static string FormaterEcartEnHeures(TimeSpan ecart, string format)
        => (ecart >= TimeSpan.FromHours(1) ? ((long)ecart.TotalHours).ToString(CultureInfo.InvariantCulture) + ":" : string.Empty)
           + ecart.ToString(format, CultureInfo.InvariantCulture);

    /// <summary>« HH:MM:SS.mmm » d'une durée de course, dont les heures peuvent excéder 24.</summary>
    public static string FormaterDuree(TimeSpan duree)
        => string.Create(CultureInfo.InvariantCulture, $"{(int)duree.TotalHours:00}:{duree.Minutes:00}:{duree.Seconds:00}.{duree.Milliseconds:000}");
}
