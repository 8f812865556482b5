/*
 * Fills an embedded xlsx template with one event and its ranking and returns the saved workbook as
 * bytes. Generer opens the template from the assembly resources and writes the event code, date
 * and two digit-derived values on the "Epreuve" sheet. It then writes a title and event fields on
 * "Resultat", clears leftover rows from row 10 down, and writes one row per ranking entry starting
 * at row 10, with CategorieSerie building column H. Nothing is kept between calls.
 */
using System.Globalization;
using ClosedXML.Excel;
using DrareTo.Application.Imports;

namespace DrareTo.Infrastructure.Export;

public sealed class CicleWebExport : ICicleWebExport
{
    private const string Modele = "DrareTo.Infrastructure.Assets.cicle_template.xlsx";

    public byte[] Generer(CicleEpreuve epreuve, IReadOnlyList<CicleLigne> classement)
    {
        using var flux = typeof(CicleWebExport).Assembly.GetManifestResourceStream(Modele)
            ?? throw new InvalidOperationException("Modèle cicleweb introuvable (ressource embarquée).");
        using var wb = new XLWorkbook(flux);

        var date = epreuve.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        // Only the digits of the code are kept, in order. For a code "AB12345678", digits is
        // "12345678", annee is "1234567" and departement is "12". A code with fewer digits gives
        // the whole digit string, which may be empty.
        var digits = new string(epreuve.CodeEpreuve.Where(char.IsDigit).ToArray());
        var annee = digits.Length >= 7 ? digits[..7] : digits;
        var departement = digits.Length >= 2 ? digits[..2] : digits;

        var feuilleEpreuve = wb.Worksheet("Epreuve");
        feuilleEpreuve.Cell("B13").Value = epreuve.CodeEpreuve;
        feuilleEpreuve.Cell("B14").Value = date;
        feuilleEpreuve.Cell("B15").Value = annee;
        feuilleEpreuve.Cell("B16").Value = departement;

        var feuille = wb.Worksheet("Resultat");
        feuille.Cell("A1").Value = epreuve.CodeEpreuve + "/ " + epreuve.NomCourse.ToUpper(CultureInfo.CurrentCulture);
        feuille.Cell("G3").Value = epreuve.CodeEpreuve;
        feuille.Cell("G4").Value = date;
        feuille.Cell("G5").Value = epreuve.Discipline;

        // Efface les lignes d'exemple (ligne 10 et au-delà), sans toucher à la ligne 9.
        // Un modèle vierge a déjà lastRow = 9 → rien à effacer ici.
        var lastRow = feuille.LastRowUsed()?.RowNumber() ?? 9;
        // Only contents are cleared, so the template's formatting on those rows stays in place for
        // the rows written below.
        if (lastRow >= 10) feuille.Rows(10, lastRow).Clear(XLClearOptions.Contents);

        int r = 10;
        foreach (var l in classement)
        {
            feuille.Cell(r, 1).Value = l.Rang;
            feuille.Cell(r, 2).Value = l.Dossard;
            feuille.Cell(r, 3).Value = l.UciId;
            feuille.Cell(r, 4).Value = l.NumeroLicence;
            feuille.Cell(r, 5).Value = l.Nom;
            feuille.Cell(r, 6).Value = l.Prenom;
            feuille.Cell(r, 7).Value = l.Club;
            // H = Catégorie + Série collées en une chaîne.
            feuille.Cell(r, 8).Value = CategorieSerie(l);
            r++;
        }

        using var mem = new MemoryStream();
        wb.SaveAs(mem);
        return mem.ToArray();
    }

    /// <summary>
    /// Joins the non-blank parts: "Junior" and "A" give "Junior - A", a blank series gives just
    /// "Junior", and both blank give an empty string.
    /// </summary>
    private static string CategorieSerie(CicleLigne l) =>
        string.Join(" - ", new[] { l.Categorie, l.Serie }.Where(s => !string.IsNullOrWhiteSpace(s)));
}
