/*
 * Builds a landscape A4 PDF start grid for a cyclo-cross race and returns it rendered through
 * ApercuRendu.Rendre. Generer sets up the page with the shared header and footer from
 * ReportElements and passes the places to Corps. Corps groups the places by their row number and
 * sorts them, then lays each row out as a fixed number of equal-width cells. Case draws a single
 * cell: a placeholder dash when no rider fills it, otherwise the bib, place, name, optional club
 * and origin.
 */
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using DrareTo.Application.Classements;
using DrareTo.Application.Reporting;

namespace DrareTo.Reporting;

/// <summary>Grille de départ style cyclo-cross : places rangées en lignes de N,
/// dossard en grand + place + nom, club et origine.</summary>
public sealed class GrilleCxReport : IGrilleCxReport
{
    private static readonly CultureInfo Fr = ReportElements.Fr;
    /// <summary>
    /// Fixed width of the left column that holds the "L{n}" row label, ahead of the relative-width
    /// rider cells.
    /// </summary>
    private const float LargeurLigne = 26f;

    /// <summary>
    /// Sets the QuestPDF license once, when the type is first used, so it is in place before
    /// Generer builds any document.
    /// </summary>
    static GrilleCxReport()
    {
        QuestPDF.Settings.License = LicenseType.Community;
    }

    public DocumentApercu Generer(
        EnTeteClassement entete, string? categorie, IReadOnlyList<PlaceGrilleCx> places, int parLigne,
        byte[]? logo = null)
    {
        // Clamps the cell count to at least one, so a parLigne of 0 or -3 gives one cell per row.
        var colonnes = Math.Max(1, parLigne);

        var doc = Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4.Landscape());
                page.Margin(1.2f, Unit.Centimetre);
                page.DefaultTextStyle(x => x.FontSize(9));

                // A null categorie interpolates as empty text, leaving the title ending in the
                // dash.
                page.Header().Element(c => ReportElements.Entete(c, entete, $"Grille de départ — {categorie}", logo));
                page.Content().PaddingVertical(8).Element(c => Corps(c, places, colonnes));
                page.Footer().Element(ReportElements.PiedDePage);
            });
        });
        return ApercuRendu.Rendre(doc);
    }

    private static void Corps(
        IContainer container, IReadOnlyList<PlaceGrilleCx> places, int colonnes)
    {
        if (places.Count == 0)
        {
            container.Text("Aucune grille construite.").Italic().FontColor(Colors.Grey.Medium);
            return;
        }
        // Rows come from each place's Ligne value, not from parLigne, and are printed in ascending
        // row order.
        var parLigne = places
            .GroupBy(p => p.Ligne)
            .OrderBy(g => g.Key)
            .ToList();

        container.Column(col =>
        {
            foreach (var ligne in parLigne)
            {
                // Sorting by Place puts the lowest place in the leftmost cell.
                var coureurs = ligne.OrderBy(p => p.Place).ToList();
                col.Item().PaddingBottom(6).Row(row =>
                {
                    row.ConstantItem(LargeurLigne).AlignMiddle()
                        .Text($"L{ligne.Key}").Bold().FontSize(11).FontColor(Colors.Grey.Darken2);
                    // Every row draws exactly colonnes cells, so shorter rows are padded with
                    // empty cells; with 3 riders and colonnes 5, cells 3 and 4 get null.
                    for (var c = 0; c < colonnes; c++)
                    {
                        var coureur = c < coureurs.Count ? coureurs[c] : null;
                        row.RelativeItem().PaddingRight(4).Element(x => Case(x, coureur));
                    }
                });
            }
        });
    }

    private static void Case(IContainer container, PlaceGrilleCx? coureur)
    {
        // Empty cells get a lighter border and a white background, which sets them apart from
        // filled ones.
        var boite = container
            .Border(1).BorderColor(coureur is null ? Colors.Grey.Lighten2 : Colors.Grey.Medium)
            .Background(coureur is null ? Colors.White : Colors.Grey.Lighten5)
            .Padding(5)
            .MinHeight(58);

        if (coureur is null)
        {
            boite.AlignCenter().AlignMiddle().Text("—").FontSize(10).FontColor(Colors.Grey.Lighten1);
            return;
        }
        boite.Column(col =>
        {
            col.Item().Row(row =>
            {
                row.RelativeItem()
                    .Text($"{coureur.Dossard}").Bold().FontSize(15).FontColor(Colors.Blue.Darken3);
                row.ConstantItem(24).AlignRight()
                    .Text($"{coureur.Place}").FontSize(8).FontColor(Colors.Grey.Darken1);
            });
            col.Item().Text(coureur.NomPrenom).FontSize(8.5f).SemiBold();
            // The club line is skipped when the club is blank, while the origin line is always
            // printed.
            if (!string.IsNullOrWhiteSpace(coureur.Club))
                col.Item().Text(coureur.Club).FontSize(7.5f).FontColor(Colors.Grey.Darken2);
            col.Item().PaddingTop(2).Text(coureur.Origine).FontSize(6.5f).Italic().FontColor(Colors.Grey.Medium);
        });
    }
}
