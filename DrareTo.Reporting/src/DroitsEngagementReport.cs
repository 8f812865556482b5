/*
 * Builds a PDF entry-fee remittance sheet for a club from a list of entry-fee lines. Generer
 * groups the lines by category and, for each group, counts entries, counts paid entries and sums
 * the amounts. It then lays out an A4 page with the shared header, a table of those groups, a
 * totals row, a signature block and the shared footer. The small helpers each add one table cell,
 * and the table fills its four columns left to right, so every row must call four of them in
 * column order. The finished document goes to ApercuRendu.Rendre, and its result is returned.
 */
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using DrareTo.Application.Reporting;

namespace DrareTo.Reporting;

/// <summary>
/// Rapport « Reversement des droits d'engagement » d'un club. Fiche de reversement :
/// pour chaque catégorie de course, le nombre d'engagés (payés + impayés) et le total
/// perçu, suivie d'un cartouche de signature du club organisateur.
/// </summary>
public sealed class DroitsEngagementReport : IDroitsEngagementReport
{
    /// <summary>
    /// The French culture shared with ReportElements controls every count and currency string on
    /// the sheet.
    /// </summary>
    private static readonly CultureInfo Fr = ReportElements.Fr;

    static DroitsEngagementReport()
    {
        // This license setting is process-wide in QuestPDF and runs once, before this class first
        // builds a document.
        QuestPDF.Settings.License = LicenseType.Professional;
    }

    /// <summary>
    /// An entry counts as paid only when its Montant is strictly positive, and a null amount adds
    /// zero to the total. For example, amounts 15, null and 0 in one category give 3 entries, 1
    /// paid and a total of 15. Blank or whitespace categories share one "(sans catégorie)" row.
    /// </summary>
    public DocumentApercu Generer(
        Application.Classements.EnTeteClassement entete, IReadOnlyList<DroitEngagementLigne> lignes)
    {
        // Agrège par catégorie de course. Une catégorie saisie en deux libellés différents
        // forme deux lignes — la bonne pratique est de saisir la catégorie normalisée (issue
        // des catégories de course), le groupement exact suffisant ici.
        var agregats = lignes
            .GroupBy(l => string.IsNullOrWhiteSpace(l.Categorie) ? "(sans catégorie)" : l.Categorie)
            .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase)
            .Select(g => new Agregat(
                g.Key,
                g.Count(),
                g.Count(l => l.Montant is > 0m),
                g.Sum(l => l.Montant ?? 0m)))
            .ToList();

        // The totals are summed from the grouped rows, so the last line always matches the figures
        // above it.
        var totalEngages = agregats.Sum(a => a.NbEngages);
        var totalPayes = agregats.Sum(a => a.NbPayes);
        var totalMontant = agregats.Sum(a => a.Total);

        var document = Document.Create(container => container.Page(page =>
        {
            page.Size(PageSizes.A4);
            page.Margin(1.4f, Unit.Centimetre);
            page.DefaultTextStyle(x => x.FontSize(10));

            page.Header().Element(c => ReportElements.Entete(c, entete, "Droits d'engagement — fiche de reversement"));

            page.Content().PaddingVertical(8).Column(col =>
            {
                col.Item().Table(table =>
                {
                    // The category column takes whatever width is left after the three fixed
                    // numeric columns.
                    table.ColumnsDefinition(c =>
                    {
                        c.RelativeColumn(3);
                        c.ConstantColumn(90);
                        c.ConstantColumn(90);
                        c.ConstantColumn(110);
                    });

                    table.Header(h =>
                    {
                        EnTete(h, "Catégorie");
                        EnTete(h, "Engagés", aligneDroite: true);
                        EnTete(h, "Payés", aligneDroite: true);
                        EnTete(h, "Total", aligneDroite: true);
                    });

                    foreach (var a in agregats)
                    {
                        Cell(table, a.Categorie);
                        CellNum(table, a.NbEngages.ToString(Fr));
                        CellNum(table, a.NbPayes.ToString(Fr));
                        CellNum(table, Euro(a.Total));
                    }

                    // The totals row is the last four cells, set apart by a darker top border
                    // instead of the bottom rule used on data rows.
                    Total(table, "TOTAL");
                    TotalNum(table, totalEngages.ToString(Fr));
                    TotalNum(table, totalPayes.ToString(Fr));
                    TotalNum(table, Euro(totalMontant));
                });

                // Signature du club organisateur.
                col.Item().PaddingTop(24).Row(row =>
                {
                    // This empty relative item takes up the free space, which pushes the 220-wide
                    // signature block to the right edge.
                    row.RelativeItem();
                    row.ConstantItem(220).Column(c =>
                    {
                        c.Item().Text("Le club organisateur").FontSize(9).SemiBold();
                        // The top border, drawn 34 units below the caption, forms the line to sign
                        // on, with the small "Signature" label just under it.
                        c.Item().PaddingTop(34).BorderTop(0.5f).BorderColor(Colors.Grey.Medium)
                            .Text("Signature").FontSize(8).FontColor(Colors.Grey.Medium);
                    });
                });
            });

            page.Footer().Element(ReportElements.PiedDePage);
        }));

        return ApercuRendu.Rendre(document);
    }

    /// <summary>
    /// The "C2" format with French culture gives two decimals with a comma separator and the euro
    /// sign after the number.
    /// </summary>
    private static string Euro(decimal montant) => montant.ToString("C2", Fr);

    /// <summary>
    /// Both branches share the same grey background and padding. The flag only adds AlignRight
    /// before the bold text.
    /// </summary>
    private static void EnTete(TableCellDescriptor h, string texte, bool aligneDroite = false)
        => (aligneDroite
                ? h.Cell().Background(Colors.Grey.Lighten3).Padding(4).AlignRight()
                : h.Cell().Background(Colors.Grey.Lighten3).Padding(4))
            .Text(texte).FontSize(9).Bold();

    private static void Cell(TableDescriptor table, string texte)
        => table.Cell().BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten2).Padding(4).Text(texte);

    private static void CellNum(TableDescriptor table, string texte)
        => table.Cell().BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten2).Padding(4).AlignRight().Text(texte);

    private static void Total(TableDescriptor table, string texte)
        => table.Cell().BorderTop(1).BorderColor(Colors.Grey.Darken1).Padding(4).Text(texte).Bold();

    private static void TotalNum(TableDescriptor table, string texte)
        => table.Cell().BorderTop(1).BorderColor(Colors.Grey.Darken1).Padding(4).AlignRight().Text(texte).Bold();

    /// <summary>
    /// Holds one table row: the grouped category label, entry count, paid count and amount total.
    /// </summary>
    private sealed record Agregat(string Categorie, int NbEngages, int NbPayes, decimal Total);
}
