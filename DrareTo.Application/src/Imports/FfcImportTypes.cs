using System.Globalization;
using System.Text;
using DrareTo.Domain.Enums;

namespace DrareTo.Application.Imports;

/// <summary>Un engagé lu dans un export FFC, avant matching sur les coureurs de la course.</summary>
public sealed record FfcEngageImport(string Nom, string Prenom, string Club, string LicenceFfc, string UciId,
    string Categorie, string Serie, decimal? Montant);

/// <summary>Aperçu non destructif d'un import FFC, pour validation avant application.</summary>
public sealed record FfcImportApercu(bool NumeroCourseDifferent, string NumeroCourseFichier,
    string NumeroCourseCourse, IReadOnlyList<FfcEngageApercu> Lignes);

/// <summary>Décodage du vocabulaire des exports FFC FileMaker (IntraCourse RTF → XML).</summary>
public static class MappageAncienneVersion
{
    /// <summary>Date au format AAAAMMJJ (texte).</summary>
    public static DateOnly? Date(string? valeur)
    {
        var v = (valeur ?? string.Empty).Trim();
        // The length and digit check rejects signs and spaces before parsing; an invalid calendar
        // date such as 20230230 still returns null.
        if (v.Length != 8 || !v.All(char.IsDigit))
            return null;
        return DateOnly.TryParseExact(v, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? d : null;
    }

    /// <summary>Time FileMaker en centièmes de seconde → TimeSpan ; null pour ≤ 0.</summary>
    public static TimeSpan? Temps(string? valeur)
    {
        var centiemes = Entier(valeur);
        // One hundredth is 10 ms, so "150" becomes 1.5 seconds; zero, negative and unparsable
        // values give null.
        return centiemes is > 0 ? TimeSpan.FromMilliseconds(centiemes.Value * 10L) : null;
    }

    /// <summary>Code numérique FFC 2=Montée, 3=Contre-montre, sinon Plat : trois courses sur route.</summary>
    public static TypeCourse TypeCourse(string? valeur) => Domain.Enums.TypeCourse.Route;

    /// <summary>Le code 3 (contre-montre) est un format de course ; les autres courent en ligne.</summary>
    public static FormatCourse Format(string? valeur)
        => Entier(valeur) == 3 ? FormatCourse.ContreLaMontre : FormatCourse.EnLigne;

    /// <summary>Statut : non partant > abandon > hors course > hors délais > classé (rang) > inscrit.</summary>
    public static StatutCoureur Statut(bool partant, bool abandon, bool horsCourse, bool horsDelais, int? rang)
    {
        // Checks run in priority order, so a rider marked both abandon and hors délais is reported
        // as Abandon.
        if (!partant) return StatutCoureur.NonPartant;
        if (abandon) return StatutCoureur.Abandon;
        if (horsCourse) return StatutCoureur.HorsCourse;
        if (horsDelais) return StatutCoureur.HorsDelais;
        return rang is > 0 ? StatutCoureur.Classe : StatutCoureur.EnCourse;
    }

    /// <summary>Entier tolérant (codes souvent écrits « 1.00 »).</summary>
    public static int? Entier(string? valeur)
    {
        var v = (valeur ?? string.Empty).Trim();
        if (v.Length == 0)
            return null;
        // Everything from the first point or comma is dropped without rounding, so "1.00" gives 1
        // and "2,9" gives 2.
        var coupure = v.IndexOfAny(['.', ',']);
        if (coupure >= 0)
            v = v[..coupure];
        return int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : null;
    }

    /// <summary>Nombre réel (virgule ou point).</summary>
    public static double? Reel(string? valeur)
    {
        // A comma is turned into a point so both decimal styles parse under the invariant culture;
        // a value holding both separators fails and returns null.
        var v = (valeur ?? string.Empty).Trim().Replace(',', '.');
        if (v.Length == 0)
            return null;
        return double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : null;
    }

    /// <summary>Montant décimal (virgule ou point).</summary>
    public static decimal? Montant(string? valeur)
    {
        var v = (valeur ?? string.Empty).Trim().Replace(',', '.');
        if (v.Length == 0)
            return null;
        return decimal.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : null;
    }

    /// <summary>Booléen textuel FileMaker/XML (« 1 », « true » ou « vrai »).</summary>
    public static bool Booleen(string? valeur)
    {
        var v = (valeur ?? string.Empty).Trim();
        return v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase)
            || v.Equals("vrai", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Trimmed text, or null when empty or whitespace, so empty fields are stored as missing.
    /// </summary>
    public static string? Texte(string? valeur)
    {
        var v = (valeur ?? string.Empty).Trim();
        return v.Length == 0 ? null : v;
    }

    /// <summary>N° de licence réduit aux caractères alphanumériques (tolère balises ou espaces intégrées).</summary>
    public static string? NumeroLicence(string? valeur)
    {
        // Every non-alphanumeric character is removed, so "AB 12-34" becomes "AB1234"; null if
        // nothing remains.
        var v = new string((valeur ?? string.Empty).Where(char.IsLetterOrDigit).ToArray());
        return v.Length == 0 ? null : v;
    }

    /// <summary>
    /// Texte balisé RTF (FileMaker à la source) → texte brut; inchangé sinon. Minimal mais opérationnel : groupes
    /// info, pict, fonttbl, colortbl, stylesheet et generator sautés, retours à la ligne bruts avalés, \'hh interprété
    /// en Windows-1252, \par, \row et \line transformés en saut de ligne et \tab en tabulation.
    /// </summary>
    public static string? TexteDepuisRtf(string? rtf)
    {
        var source = rtf ?? string.Empty;
        if (source.Length == 0)
            return null;
        if (!source.TrimStart().StartsWith("{\\rtf", StringComparison.OrdinalIgnoreCase))
            return Texte(source);

        var sortie = new StringBuilder();
        int i = 0, sauterProfondeur = 0, profondeur = 0;
        while (i < source.Length)
        {
            var c = source[i];
            if (c == '{')
            {
                profondeur++;
                i++;
                continue;
            }
            if (c == '}')
            {
                // Skipping ends only when the brace closing the group that opened it is reached,
                // so nested groups inside a skipped group stay skipped.
                if (sauterProfondeur > 0 && profondeur == sauterProfondeur)
                    sauterProfondeur = 0;
                profondeur--;
                i++;
                continue;
            }
            if (c == '\\')
            {
                // A backslash-quote escape needs four characters; a truncated one near the end
                // falls through to control-word parsing instead. The four characters are consumed
                // even when the hex fails to parse or the group is skipped.
                if (i + 3 < source.Length && source[i + 1] == '\'')
                {
                    if (sauterProfondeur == 0 && byte.TryParse(source.AsSpan(i + 2, 2),
                        NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var octet))
                        sortie.Append(Cp1252(octet));
                    i += 4;
                    continue;
                }
                if (i + 1 < source.Length && source[i + 1] is '\\' or '{' or '}')
                {
                    if (sauterProfondeur == 0)
                        sortie.Append(source[i + 1]);
                    i += 2;
                    continue;
                }
                // Control words are letters followed by an optional signed number and one optional
                // space delimiter; the parameter is discarded. An unknown word is consumed
                // silently.
                var debutMot = ++i;
                while (i < source.Length && char.IsLetter(source[i]))
                    i++;
                var mot = source[debutMot..i];
                if (mot.Length == 0 && i < source.Length)
                {
                    i++;
                    continue;
                }
                while (i < source.Length && (char.IsDigit(source[i]) || source[i] == '-'))
                    i++;
                if (i < source.Length && source[i] == ' ')
                    i++;
                switch (mot)
                {
                    case "par" or "row" or "line":
                        if (sauterProfondeur == 0)
                            sortie.Append('\n');
                        break;
                    case "tab":
                        if (sauterProfondeur == 0)
                            sortie.Append('\t');
                        break;
                    case "info" or "pict" or "fonttbl" or "colortbl" or "stylesheet" or "generator":
                        // The current depth is recorded, so everything up to the matching closing
                        // brace is dropped, including text already in this group after the
                        // keyword.
                        sauterProfondeur = profondeur;
                        break;
                }
                continue;
            }
            // Raw line breaks in RTF are formatting only; real line breaks come from par, row and
            // line.
            if (c is '\n' or '\r')
            {
                i++;
                continue;
            }
            if (sauterProfondeur == 0)
                sortie.Append(c);
            i++;
        }
        // Newlines are built as a single line feed and converted at the end, so output uses the
        // platform line ending and is trimmed, giving null when empty.
        return Texte(sortie.ToString().Replace("\n", Environment.NewLine));
    }

    /// <summary>
    /// Bytes 0x80 to 0x9F map to their Windows-1252 characters; unlisted ones and all other bytes
    /// are cast directly, which matches Latin-1 for 0xA0 and above.
    /// </summary>
    private static char Cp1252(byte octet) => octet switch
    {
        0x80 => '€',
        0x82 => '‚',
        0x83 => 'ƒ',
        0x84 => '„',
        0x85 => '…',
        0x86 => '†',
        0x87 => '‡',
        0x88 => 'ˆ',
        0x89 => '‰',
        0x8A => 'Š',
        0x8B => '‹',
        0x8C => 'Œ',
        0x8E => 'Ž',
        0x91 => '‘',
        0x92 => '’',
        0x93 => '“',
        0x94 => '”',
        0x95 => '•',
        0x96 => '–',
        0x97 => '—',
        0x98 => '˜',
        0x99 => '™',
        0x9A => 'š',
        0x9B => '›',
        0x9C => 'œ',
        0x9E => 'ž',
        0x9F => 'Ÿ',
        _ => (char)octet
    };

    /// <summary>Clé de matching insensible à la casse, aux accents et aux espaces superflues.</summary>
    public static string Cle(string? nom) => NormalisationTexte.Cle(nom);
}
