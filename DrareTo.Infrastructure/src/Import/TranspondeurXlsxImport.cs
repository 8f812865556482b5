/*
 * Reads transponder numbers from the first worksheet of an xlsx file or stream. TrouverEntetes
 * searches the first 15 rows for the first row holding a header with "transpondeur", and notes a
 * "rapide" column on that row if there is one. Each later row down to the last used row gives one
 * LigneTranspondeur, and rows whose transponder cell is blank are skipped. LireTexte and
 * LireEntier turn cells into text and optional integers, and Normaliser makes header matching
 * case- and accent-insensitive.
 */
using System.Globalization;
using ClosedXML.Excel;
using DrareTo.Application.Transpondeurs;

namespace DrareTo.Infrastructure.Import;

/// <summary>Adaptateur XLSX de <see cref="ITranspondeurImport"/> : lecture via ClosedXML.
/// En-têtes repérées par leur libellé (« rapide », « … transpondeur… »), pas par leur position :
/// le fichier n'est pas cadré sur A1 et porte parfois des métadonnées au-dessus.</summary>
public sealed class TranspondeurXlsxImport : ITranspondeurImport
{
    public IReadOnlyList<LigneTranspondeur> LireXlsx(string chemin)
    {
        using var flux = File.OpenRead(chemin);
        return LireXlsx(flux);
    }

    public IReadOnlyList<LigneTranspondeur> LireXlsx(Stream flux)
    {
        using var wb = new XLWorkbook(flux);
        var ws = wb.Worksheets.First();
        var (entete, colRapide, colTransp) = TrouverEntetes(ws);
        var sortie = new List<LigneTranspondeur>();
        // Without a transponder header the result is an empty list, not an error.
        if (entete == 0 || colTransp == 0) return sortie;

        // When the sheet reports no used row, derniere equals entete and the loop below reads
        // nothing.
        var derniere = ws.LastRowUsed()?.RowNumber() ?? entete;
        for (int r = entete + 1; r <= derniere; r++)
        {
            var numero = LireTexte(ws.Cell(r, colTransp));
            if (string.IsNullOrWhiteSpace(numero)) continue;
            // When there is no quick-number column, every line gets a null quick number.
            var rapide = colRapide > 0 ? LireEntier(ws.Cell(r, colRapide)) : null;
            sortie.Add(new LigneTranspondeur(rapide, numero));
        }
        return sortie;
    }

    /// <summary>Ligne d'en-têtes et colonnes ; repère par libellé, tolérant à la capitalisation et aux accents.</summary>
    private static (int EnTete, int Rapide, int Transp) TrouverEntetes(IXLWorksheet ws)
    {
        var max = Math.Min(ws.LastRowUsed()?.RowNumber() ?? 1, 15);
        for (int r = 1; r <= max; r++)
        {
            int rapide = 0, transp = 0;
            var lastCol = ws.Row(r).LastCellUsed()?.Address.ColumnNumber ?? 0;
            for (int c = 1; c <= lastCol; c++)
            {
                var h = Normaliser(ws.Cell(r, c).GetString());
                // The first matching column wins for each header. A header containing both words
                // counts as the transponder column only.
                if (transp == 0 && h.Contains("transpondeur", StringComparison.Ordinal)) transp = c;
                else if (rapide == 0 && h.Contains("rapide", StringComparison.Ordinal)) rapide = c;
            }
            // A row that has only a "rapide" header is not taken as the header row, and scanning
            // continues.
            if (transp != 0) return (r, rapide, transp);
        }
        return (0, 0, 0);
    }

    /// <summary>Texte d'une cellule sans « 410321796.0 » : un numérique entier s'écrit en entier.</summary>
    internal static string LireTexte(IXLCell cell)
    {
        // Whole numbers within 1e-9 are written without decimals, so 12.0 gives "12". Other
        // numbers and text fall back to the cell's trimmed string.
        if (cell.DataType == XLDataType.Number && cell.TryGetValue(out double n)
            && Math.Abs(n - Math.Round(n)) < 1e-9)
            return ((long)Math.Round(n)).ToString(CultureInfo.InvariantCulture);
        return cell.GetString().Trim();
    }

    internal static int? LireEntier(IXLCell cell)
    {
        // A numeric cell with a whole value becomes that int. Otherwise the trimmed string must
        // parse as an invariant-culture integer, or the result is null.
        if (cell.TryGetValue(out double n) && Math.Abs(n - Math.Round(n)) < 1e-9)
            return (int)Math.Round(n);
        return int.TryParse(cell.GetString().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)
            ? i : null;
    }

    /// <summary>Minuscules + dépouillement des accents, pour comparer les libellés d'en-tête.</summary>
    private static string Normaliser(string? s)
    {
        if (string.IsNullOrWhiteSpace(s)) return string.Empty;
        // FormD splits each accented letter into a base letter plus a combining mark, and the loop
        // below drops the marks, so "Numéro Transpondeur" becomes "numero transpondeur".
        var decompose = s.Trim().ToLowerInvariant().Normalize(System.Text.NormalizationForm.FormD);
        var sb = new System.Text.StringBuilder(decompose.Length);
        foreach (var c in decompose)
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) sb.Append(c);
        return sb.ToString();
    }
}
