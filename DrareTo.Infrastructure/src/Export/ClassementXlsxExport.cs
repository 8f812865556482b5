/*
 * Writes a ranking to an xlsx file at a given path, in one of two layouts: a standard one with a
 * lap-deficit column, or a time-trial one with a time and rank pair per intermediate split. Both
 * layouts build a "Classement" sheet the same way. EnTeteEpreuve fills rows 1 and 2, EcrireEntetes
 * writes the column titles on row LigneEntetes, and each ranking line goes on the rows after it.
 * Identite fills columns 1 to 9, the layout-specific columns follow, and Finir adds the filter,
 * freeze and column widths before saving. Row 3 is left empty.
 */
using System.Globalization;
using ClosedXML.Excel;
using DrareTo.Application.Classements;
using DrareTo.Application.Reporting;

namespace DrareTo.Infrastructure.Export;

/// <summary>Adaptateur XLSX de <see cref="IClassementXlsxExport"/> : génération via ClosedXML.
/// En-tête d'épreuve (titre en gras + ligne de détails grisée, libellés partagés avec l'impression),
/// bandeau d'en-tête coureur ancré, filtrage activé, panneau figé sous l'en-tête, colonnes ajustées,
/// codes et temps au format texte (affichage stable, pas de conversion implicite côté Excel).</summary>
public sealed class ClassementXlsxExport : IClassementXlsxExport
{
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");
    /// <summary>
    /// Row of column titles, with data starting on the next row. Changing this value moves the
    /// titles, the data, the filter range and the frozen pane together.
    /// </summary>
    private const int LigneEntetes = 4;

    public void Ecrire(string chemin, EnTeteClassement entete,
        IReadOnlyList<LigneClassementXlsx> lignes)
    {
        using var wb = new XLWorkbook();
        var ws = wb.AddWorksheet("Classement");

        EnTeteEpreuve(ws, entete);

        var colonnes = new[] { "Rang", "Dossard", "Nom", "Prénom", "Club", "UCI Id", "N° licence",
            "Catégorie", "Série", "Temps", "Écart", "Tours de retard" };
        EcrireEntetes(ws, colonnes);

        for (int i = 0; i < lignes.Count; i++)
        {
            var l = lignes[i];
            int row = LigneEntetes + 1 + i;
            Identite(ws, row, l.Rang, l.Dossard, l.Nom, l.Prenom, l.Club, l.UciId, l.NumeroLicence, l.Categorie, l.Serie);
            Texte(ws.Cell(row, 10), l.Temps);
            Texte(ws.Cell(row, 11), l.Ecart);
            // A zero lap deficit leaves the cell empty rather than showing 0.
            if (l.ToursDeRetard > 0) ws.Cell(row, 12).Value = l.ToursDeRetard;
        }

        Finir(ws, lignes.Count, colonnes.Length);
        wb.SaveAs(chemin);
    }

    public void EcrireClm(string chemin, EnTeteClassement entete,
        IReadOnlyList<LigneClassementClmXlsx> lignes, IReadOnlyList<string> titresInters)
    {
        using var wb = new XLWorkbook();
        var ws = wb.AddWorksheet("Classement");

        EnTeteEpreuve(ws, entete);

        // Chaque intermédiaire déclaré : un couple temps + rang, le titre étant partagé par les deux
        // colonnes ; pas de repère tour sur un contre-la-montre.
        var colonnes = new List<string> { "Rang", "Dossard", "Nom", "Prénom", "Club", "UCI Id", "N° licence",
            "Catégorie", "Série" };
        // With titles "Km 10" and "Km 20", the columns after Série are "Km 10", "Km 10 rg", "Km
        // 20" and "Km 20 rg", which puts Temps and Écart at columns 14 and 15.
        foreach (var titre in titresInters)
        {
            colonnes.Add(titre);
            colonnes.Add(titre + " rg");
        }
        colonnes.Add("Temps");
        colonnes.Add("Écart");
        EcrireEntetes(ws, colonnes);

        for (int i = 0; i < lignes.Count; i++)
        {
            var l = lignes[i];
            int row = LigneEntetes + 1 + i;
            Identite(ws, row, l.Rang, l.Dossard, l.Nom, l.Prenom, l.Club, l.UciId, l.NumeroLicence, l.Categorie, l.Serie);
            // Column 10 is the first one after Série, which Identite writes in column 9.
            int c = 10;
            for (int k = 0; k < titresInters.Count; k++)
            {
                // Intermediates are matched to titresInters by position. A line with fewer entries
                // gets empty cells for the missing ones, and entries beyond the declared titles
                // are not written.
                var inter = k < l.Inters.Count ? l.Inters[k] : null;
                if (!string.IsNullOrEmpty(inter?.Temps)) Texte(ws.Cell(row, c), inter.Temps);
                // A missing intermediate rank leaves its rank cell empty.
                if (inter?.Rang is int rg) ws.Cell(row, c + 1).Value = rg;
                c += 2;
            }
            Texte(ws.Cell(row, c), l.Temps);
            Texte(ws.Cell(row, c + 1), l.Ecart);
        }

        Finir(ws, lignes.Count, colonnes.Count);
        wb.SaveAs(chemin);
    }

    private static void EnTeteEpreuve(IXLWorksheet ws, EnTeteClassement entete)
    {
        ws.Cell(1, 1).Value = entete.NomCourse;
        ws.Cell(1, 1).Style.Font.Bold = true;
        ws.Cell(1, 1).Style.Font.FontSize = 14;

        // Mêmes libellés que l'impression, sur une seule ligne.
        string? codeEpreuve = entete.CodeEpreuve;
        // The date uses French day and month names. Null or blank parts, including the event
        // number when the code is empty, are dropped by the Where below, so no separator is
        // doubled.
        var details = new[] { entete.Lieu, entete.Date.ToString("dddd d MMMM yyyy", Fr), entete.Discipline,
            string.IsNullOrEmpty(codeEpreuve) ? null : "N° " + codeEpreuve, entete.Organisateur };

        ws.Cell(2, 1).Value = string.Join("  •  ", details.Where(x => !string.IsNullOrWhiteSpace(x)));
        ws.Cell(2, 1).Style.Font.FontColor = XLColor.Gray;
    }

    private static void EcrireEntetes(IXLWorksheet ws, IReadOnlyList<string> colonnes)
    {
        for (int c = 0; c < colonnes.Count; c++)
            ws.Cell(LigneEntetes, c + 1).Value = colonnes[c];
        var bandeau = ws.Range(LigneEntetes, 1, LigneEntetes, colonnes.Count);
        bandeau.Style.Font.Bold = true;
        bandeau.Style.Fill.BackgroundColor = XLColor.FromArgb(236, 239, 243);
    }

    private static void Identite(IXLWorksheet ws, int r, string rang, int dossard, string nom,
        string prenom, string club, string? uciId, string? numeroLicence, string? categorie, string? serie)
    {
        // Rank goes in as text so non-numeric ranks sit in the same column as numeric ones, while
        // the bib is written as a number.
        Texte(ws.Cell(r, 1), rang);
        ws.Cell(r, 2).Value = dossard;
        ws.Cell(r, 3).Value = nom;
        ws.Cell(r, 4).Value = prenom;
        ws.Cell(r, 5).Value = club;
        Texte(ws.Cell(r, 6), uciId ?? string.Empty);
        Texte(ws.Cell(r, 7), numeroLicence ?? string.Empty);
        ws.Cell(r, 8).Value = categorie ?? string.Empty;
        ws.Cell(r, 9).Value = serie ?? string.Empty;
    }

    private static void Finir(IXLWorksheet ws, int nbLignes, int nbColonnes)
    {
        // With no data lines the sheet gets neither a filter nor a frozen pane, but column widths
        // are still adjusted.
        if (nbLignes > 0)
        {
            // For example, three data lines give a filter range from row 4 to row 7.
            ws.Range(LigneEntetes, 1, LigneEntetes + nbLignes, nbColonnes).SetAutoFilter(); // en-têtes + données
            ws.SheetView.FreezeRows(LigneEntetes);
        }
        ws.Columns(1, nbColonnes).AdjustToContents();
    }

    /// <summary>Format texte : codes et temps affichés comme tels, pas convertis par Excel.</summary>
    private static void Texte(IXLCell cellule, string valeur)
    {
        // The text format is set before the value so that numeric-looking codes and times are
        // stored and shown exactly as given.
        cellule.Style.NumberFormat.Format = "@";
        cellule.SetValue(valeur);
    }
}
