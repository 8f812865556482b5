/*
 * Builds a landscape A4 prize sheet and returns its PDF bytes with PNG page previews at 150 dpi.
 * Each row has place, bib, name, club, UCI id, amount and a blank signature box. Generer joins a
 * header (optional logo, title, place and date), the table from Tableau, and the footer shared
 * through ReportElements. The rows are printed in the order the caller supplies them.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using DrareTo.Application.Classements;
using DrareTo.Application.Reporting;

namespace DrareTo.Reporting;

/// <summary>Fiche PDF « Prix Fédération ».</summary>
public sealed class PrixFfcReport : IPrixFfcReport
{
    private static readonly System.Globalization.CultureInfo Fr = ReportElements.Fr;

    /// <summary>
    /// Sets the process-wide QuestPDF licence before the first document of this class is built.
    /// </summary>
    static PrixFfcReport() => QuestPDF.Settings.License = LicenseType.Community;

    public DocumentApercu Generer(EnTeteClassement entete, IReadOnlyList<LignePrix> lignes, byte[]? logo = null)
    {
        var doc = Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4.Landscape());
                page.Margin(1, Unit.Centimetre);
                page.DefaultTextStyle(x => x.FontSize(9));

                page.Header().Element(c => Entete(c, entete, logo));
                page.Content().PaddingVertical(8).Element(c => Tableau(c, lignes));
                page.Footer().Element(ReportElements.PiedDePage);
            });
        });

        var images = doc.GenerateImages(new ImageGenerationSettings { ImageFormat = ImageFormat.Png, RasterDpi = 150 }).ToList();
        return new DocumentApercu(doc.GeneratePdf(), images);
    }

    private static void Entete(IContainer container, EnTeteClassement e, byte[]? logo)
    {
        container.Column(col =>
        {
            if (logo is { Length: > 0 })
                col.Item().AlignCenter().Height(60).Image(logo).FitHeight();
            col.Item().Text("PRIX FEDERATION").FontSize(16).Bold().AlignCenter();
            col.Item().PaddingTop(4).Row(row =>
            {
                // A blank Lieu leaves NomCourse alone; otherwise both appear as "Lieu -
                // NomCourse".
                var lieuCourse = string.IsNullOrWhiteSpace(e.Lieu) ? e.NomCourse : $"{e.Lieu} - {e.NomCourse}";
                row.RelativeItem().Text(lieuCourse).FontSize(9);
                row.ConstantItem(160).AlignRight().Text($"{e.Date:dd/MM/yy}").FontSize(9);
            });
        });
    }

    private static void Tableau(IContainer container, IReadOnlyList<LignePrix> lignes)
    {
        // With no rows, an italic message replaces the table.
        if (lignes.Count == 0)
        {
            container.Text("Aucune grille de prix déclarée pour cette course.").Italic().FontColor(Colors.Grey.Medium);
            return;
        }

        container.Table(table =>
        {
            // Place, bib, UCI id and prize have fixed widths. Name, club and signature split the
            // rest of the width in the ratio 2.4 : 2.4 : 2.6, so the signature gets about 35 % of
            // it.
            table.ColumnsDefinition(c =>
            {
                c.ConstantColumn(36);
                c.ConstantColumn(46);
                c.RelativeColumn(2.4f);
                c.RelativeColumn(2.4f);
                c.ConstantColumn(86);
                c.ConstantColumn(60);
                c.RelativeColumn(2.6f);
            });

            // Header labels are declared in the same order as the seven columns above.
            table.Header(h =>
            {
                EnTete(h, "Place");
                EnTete(h, "Dossard");
                EnTete(h, "Nom");
                EnTete(h, "Club");
                EnTete(h, "UCI Id");
                EnTete(h, "Prix");
                EnTete(h, "Signature");
            });

            // Each row adds exactly seven cells in column order; adding or dropping one would
            // shift every later row.
            foreach (var r in lignes)
            {
                Cell(table).AlignCenter().Text(r.Place.ToString(Fr));
                // A missing bib prints as an empty cell.
                Cell(table).AlignCenter().Text(r.Dossard?.ToString(Fr) ?? string.Empty);
                Cell(table).Text(r.Nom);
                Cell(table).Text(r.Club);
                Cell(table).AlignCenter().Text(r.UciId);
                // Two decimals with the French comma and no currency sign: 150 gives "150,00".
                Cell(table).AlignRight().Text(r.Montant.ToString("0.00", Fr));
                Cell(table).Text(string.Empty); // colonne signature — laissée blanche
            }
        });
    }

    private static void EnTete(TableCellDescriptor h, string texte)
        => h.Cell().Background(Colors.Grey.Lighten2).Border(.5f).BorderColor(Colors.Grey.Lighten1)
            .Padding(4).AlignCenter().Text(texte).FontSize(9).Bold();

    /// <summary>
    /// Shared style for body cells: a thin border, 6 points of vertical padding for taller rows,
    /// and text centred vertically.
    /// </summary>
    private static IContainer Cell(TableDescriptor table)
        => table.Cell().Border(.5f).BorderColor(Colors.Grey.Lighten1).PaddingVertical(6).PaddingHorizontal(4).AlignMiddle();
}
