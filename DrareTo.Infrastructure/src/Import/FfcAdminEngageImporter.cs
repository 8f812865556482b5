/*
 * Reads the first worksheet of an AdminEngage Excel export into typed rows. The race number comes
 * from cell A1, then TrouverEntetes finds the header row and maps each recognised header to a
 * column, with the first matching column winning. Parse then reads every later row down to the
 * last used row through Lire. Age and bib number are parsed with the invariant culture, and the
 * amount with fr-FR. If no header row is found, the race number is still returned with an empty
 * list of rows.
 */
using System.Globalization;
using System.Text;
using ClosedXML.Excel;
using DrareTo.Application;

namespace DrareTo.Infrastructure.Import;

/// <summary>Une ligne du fichier Excel FFC AdminEngage.</summary>
public sealed class FfcEngageRow
{
    public string? Licence { get; set; }
    public string? Nom { get; set; }
    public string? Prenom { get; set; }
    public string? Sexe { get; set; }
    public string? UciId { get; set; }
    public string? Nip { get; set; }
    public string? Nationalite { get; set; }
    public string? Categorie { get; set; }
    public string? SousCategorie { get; set; }
    public string? Club { get; set; }
    public int? Age { get; set; }
    public int? Dossard { get; set; }
    public decimal? Montant { get; set; }

    /// <summary>
    /// Catégorie affichable : concaténation ordonnée de <see cref="Categorie"/> et
    /// <see cref="SousCategorie"/>, soit par exemple <c>« Sen Hommes »</c>. Vide si les
    /// deux sont absentes.
    /// </summary>
    public string? CategorieComplete
    {
        get
        {
            // Blank parts are dropped and the rest are trimmed. For example, Categorie " Sen "
            // with a null SousCategorie gives "Sen", and two blank parts give null rather than an
            // empty string.
            IEnumerable<string> parties = new[] { Categorie, SousCategorie }
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s!.Trim());
            string joined = string.Join(' ', parties);
            return joined.Length == 0 ? null : joined;
        }
    }
}

/// <summary>
/// Lignes is the list built in Parse, in sheet order. NumeroCourse may be null when A1 is blank.
/// </summary>
public sealed record FfcParseResult(string? NumeroCourse, IReadOnlyList<FfcEngageRow> Lignes);

/// <summary>
/// Lecteur des Excel produits par AdminEngage (FFC). Le fichier est tabulaire : les
/// colonnes sont reconnues par leur libellé d'en-tête (variantes avec/sans accent,
/// "UCI ID"/"UciID", ordre différent selon les versions d'AdminEngage).
/// </summary>
public static class FfcXlsxParser
{
    /// <summary>
    /// The French culture lets ParseMontant read a comma as the decimal separator, so "12,50" gives
    /// 12.50.
    /// </summary>
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");

    public static FfcParseResult Parse(Stream xlsx)
    {
        using XLWorkbook wb = new(xlsx);
        // Only the first sheet is read; any other sheets in the workbook are ignored.
        IXLWorksheet ws = wb.Worksheets.First();

        // A1 is read before the header search, so the race number survives even when no header row
        // is found.
        string? numeroCourse = ExtraireNumeroCourse(ws.Cell(1, 1).GetString());

        (int ligneEntetes, Dictionary<string, int> cols) = TrouverEntetes(ws);
        List<FfcEngageRow> lignes = new();
        // Sheet rows are numbered from 1, so TrouverEntetes uses 0 to mean that no header row
        // matched.
        if (ligneEntetes == 0)
        {
            return new FfcParseResult(numeroCourse, lignes);
        }

        // On an empty sheet LastRowUsed gives null, and the fallback makes the loop run zero
        // times.
        int derniereLigne = ws.LastRowUsed()?.RowNumber() ?? ligneEntetes;
        for (int r = ligneEntetes + 1; r <= derniereLigne; r++)
        {
            string? licence = Lire(ws, r, cols, "licence");
            string? nom = Lire(ws, r, cols, "nom");
            // A row is skipped only when both licence and name are blank. A row with a licence but
            // no name is kept.
            if (string.IsNullOrWhiteSpace(licence) && string.IsNullOrWhiteSpace(nom))
            {
                continue;
            }
            lignes.Add(new FfcEngageRow
            {
                Licence = licence,
                Nom = nom,
                Prenom = Lire(ws, r, cols, "prenom"),
                Sexe = Lire(ws, r, cols, "sexe"),
                UciId = Lire(ws, r, cols, "uciid"),
                Nip = Lire(ws, r, cols, "nip"),
                Nationalite = Lire(ws, r, cols, "nationalite"),
                Categorie = Lire(ws, r, cols, "categorie"),
                SousCategorie = Lire(ws, r, cols, "souscategorie"),
                Club = Lire(ws, r, cols, "club"),
                Age = ParseInt(Lire(ws, r, cols, "age")),
                Dossard = ParseInt(Lire(ws, r, cols, "dossard")),
                Montant = ParseMontant(Lire(ws, r, cols, "montant")),
            });
        }

        return new FfcParseResult(numeroCourse, lignes);
    }

    /// <summary>
    /// Ligne 1 de AdminEngage : <c>"&lt;n°&gt;: " &lt;Nom complet de la course&gt;</c>
    /// (ex : <c>"999: " TEST 2026-08-11 0-1ère J1</c>). Le texte avant le premier
    /// deux-points est retourné ; ligne vide : <c>null</c>.
    /// </summary>
    private static string? ExtraireNumeroCourse(string ligne1)
    {
        if (string.IsNullOrWhiteSpace(ligne1))
        {
            return null;
        }
        // The text before the first colon is kept, so "12: Course" gives "12". With no colon, or a
        // colon in first position, the whole trimmed line is returned.
        int sep = ligne1.IndexOf(':');
        string infosFfc = sep > 0 ? ligne1.Substring(0, sep) : ligne1;
        return infosFfc.Trim();
    }

    private static (int ligne, Dictionary<string, int> cols) TrouverEntetes(IXLWorksheet ws)
    {
        int derniereLigne = ws.LastRowUsed()?.RowNumber() ?? 1;
        // Only the first 15 rows are scanned. A header row placed lower leaves the result with no
        // rows.
        int limite = Math.Min(derniereLigne, 15);
        for (int r = 1; r <= limite; r++)
        {
            Dictionary<string, int> cols = new();
            int derniereColonne = ws.Row(r).LastCellUsed()?.Address.ColumnNumber ?? 0;
            for (int c = 1; c <= derniereColonne; c++)
            {
                string? cle = Cle(ws.Cell(r, c).GetString());
                // If several columns map to the same key, such as two licence headers, the
                // leftmost one is used.
                if (cle is not null && !cols.ContainsKey(cle))
                {
                    cols[cle] = c;
                }
            }
            // A row counts as the header only if it has both the name and bib columns; otherwise
            // the scan moves on to the next row.
            if (cols.ContainsKey("nom") && cols.ContainsKey("dossard"))
            {
                return (r, cols);
            }
        }
        return (0, new Dictionary<string, int>());
    }

    /// <summary>
    /// Normalise un libellé d'en-tête en identifiant stable.
    /// Variantes actuellement supportées :
    /// - `Sous Categorie` (avec/sans accent et majuscules)
    /// - `Catégorie` (avec/sans accent et majuscules)
    /// - `Licence FFC` ou `Licence` simple
    /// </summary>
    private static string? Cle(string header)
    {
        string n = NormalisationTexte.Cle(header);
        // Arm order decides overlaps. A header that contains both "licence" and "uci" maps to
        // licence, because the Contains("licence") test comes first. Headers starting with "cout"
        // or "montant" both map to the amount key.
        return n switch
        {
            "nom" => "nom",
            "prenom" => "prenom",
            "sexe" => "sexe",
            not null when n.StartsWith("sous categorie", StringComparison.Ordinal) => "souscategorie",
            not null when n.StartsWith("categorie", StringComparison.Ordinal) => "categorie",
            not null when n.Contains("licence", StringComparison.Ordinal) => "licence",
            not null when n.Contains("uci", StringComparison.Ordinal) => "uciid",
            not null when n.StartsWith("nationalite", StringComparison.Ordinal) => "nationalite",
            "nip" => "nip",
            not null when n.StartsWith("age", StringComparison.Ordinal) => "age",
            "club" => "club",
            "comite" => "comite",
            "team" => "team",
            "dossard" => "dossard",
            "statut" => "statut",
            not null when n.StartsWith("cout", StringComparison.Ordinal)
                       || n.StartsWith("montant", StringComparison.Ordinal) => "montant",
            _ => null,
        };
    }

    private static string? Lire(IXLWorksheet ws, int row, Dictionary<string, int> cols, string key)
    {
        if (!cols.TryGetValue(key, out int col))
        {
            return null;
        }
        // Whitespace-only cells become null, so callers only need to test for null.
        string v = ws.Cell(row, col).GetString().Trim();
        return v.Length == 0 ? null : v;
    }

    /// <summary>
    /// Only plain integers are accepted: "12" gives 12, while "12 ans" or "12.5" give null.
    /// </summary>
    private static int? ParseInt(string? s) =>
        int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : null;

    private static decimal? ParseMontant(string? s)
    {
        if (string.IsNullOrWhiteSpace(s))
        {
            return null;
        }
        // The euro sign is removed before parsing, so "12,50 €" gives 12.50. Text that cannot be
        // parsed gives null instead of throwing.
        s = s.Replace("€", "").Trim();
        return decimal.TryParse(s, NumberStyles.Currency, Fr, out decimal v) ? v : null;
    }

    /// <summary>Minuscule + suppression des accents pour la comparaison des en-têtes.</summary>
    private static string Normaliser(string? s)
    {
        if (string.IsNullOrWhiteSpace(s))
        {
            return string.Empty;
        }
        string normalise = s.Trim().ToLowerInvariant().Normalize(NormalizationForm.FormD);
        StringBuilder sb = new(normalise.Length);
        foreach (char ch in normalise)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
            {
                sb.Append(ch);
            }
        }
        // Compacte les espaces pour faciliter la comparaison
        return string.Join(' ', sb.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries));
    }
}
