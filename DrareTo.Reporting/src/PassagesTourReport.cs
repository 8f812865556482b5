/*
 * Builds a landscape A4 grid of lap passages and returns the PDF bytes together with PNG previews
 * of its pages. Each row is a bib and each column is a lap. Generer puts together the header from
 * Entete, the grid from Tableau and the footer shared through ReportElements. One QuestPDF
 * document is rendered twice: first to images at 150 dpi, then to PDF. Tableau looks up each row's
 * laps by lap number, so a lap with no entry leaves an empty cell.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using DrareTo.Application.Classements;
using DrareTo.Application.Reporting;

namespace DrareTo.Reporting;

/// <summary>Passages coureurs par tour : une ligne par dossard, une colonne par tour (temps de passage + temps de tour en dessous).</summary>
public sealed class PassagesTourReport : IPassagesTourReport
{
    private static readonly System.Globalization.CultureInfo Fr = ReportElements.Fr;

    /// <summary>
    /// Runs once before the class is first used, so the QuestPDF licence is set before any document
    /// is built; the setting is process-wide.
    /// </summary>
    static PassagesTourReport() => QuestPDF.Settings.License = LicenseType.Community;

    public DocumentApercu Generer(EnTeteClassement entete, IReadOnlyList<LignePassages> lignes, int nbTours, byte[]? logo = null)
    {
        var doc = Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4.Landscape());
                page.Margin(1, Unit.Centimetre);
                page.DefaultTextStyle(x => x.FontSize(8));

                page.Header().Element(c => Entete(c, entete, logo));
                page.Content().PaddingVertical(8).Element(c => Tableau(c, lignes, nbTours));
                page.Footer().Element(ReportElements.PiedDePage);
            });
        });

        // ToList enumerates every page image now; both outputs come from the same document
        // description.
        var images = doc.GenerateImages(new ImageGenerationSettings { ImageFormat = ImageFormat.Png, RasterDpi = 150 }).ToList();
        return new DocumentApercu(doc.GeneratePdf(), images);
    }

    private static void Entete(IContainer container, EnTeteClassement e, byte[]? logo)
    {
        container.Column(col =>
        {
            if (logo is { Length: > 0 })
                col.Item().AlignCenter().Height(60).Image(logo).FitHeight();
            col.Item().Text("PASSAGES TOUR PAR TOUR").FontSize(15).Bold().AlignCenter();
            col.Item().PaddingTop(4).Row(row =>
            {
                // With a blank Lieu only NomCourse is shown, otherwise "Lieu - NomCourse".
                var lieuCourse = string.IsNullOrWhiteSpace(e.Lieu) ? e.NomCourse : $"{e.Lieu} - {e.NomCourse}";
                row.RelativeItem().Text(lieuCourse ?? "").FontSize(9);
                row.ConstantItem(180).AlignRight().Text($"{e.Date:dd/MM/yy}").FontSize(9);
            });
        });
    }

    private static void Tableau(IContainer container, IReadOnlyList<LignePassages> lignes, int nbTours)
    {
        // Returning early here also keeps the division below from running with nbTours at zero.
        if (lignes.Count == 0 || nbTours == 0)
        {
            container.Text("Aucun passage enregistré.").Italic().FontColor(Colors.Grey.Medium);
            return;
        }

        // Lap columns are 50 points wide until that width would go past 724 in total, then they
        // shrink evenly: 10 laps gives min(50, 72.4) = 50, 20 laps gives 36.2.
        var largeurTour = Math.Min(50f, 724f / nbTours);

        container.Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                c.ConstantColumn(36);
                for (int i = 0; i < nbTours; i++) c.ConstantColumn(largeurTour);
            });

            table.Header(h =>
            {
                EnTete(h, "Dos.");
                for (int i = 1; i <= nbTours; i++) EnTete(h, i.ToString(Fr));
            });

            foreach (var ligne in lignes)
            {
                // Shading follows the bib's parity, not the row position, so two even bibs next to
                // each other are both shaded.
                var pair = ligne.Dossard % 2 == 0;
                CelluleDossard(table, pair)
                    .AlignMiddle().Text(ligne.Dossard.ToString(Fr)).FontSize(9).Bold();

                // Indexes laps by their Tour number; two entries with the same Tour make
                // ToDictionary throw, and laps numbered above nbTours are never shown.
                var parTour = ligne.Tours.ToDictionary(t => t.Tour);
                for (int tour = 1; tour <= nbTours; tour++)
                {
                    // Every lap gets a cell, found or not, so each row fills exactly nbTours + 1
                    // cells and the next bib starts in the first column.
                    var cell = Cellule(table, pair);
                    if (parTour.TryGetValue(tour, out var tp))
                    {
                        cell.Column(c =>
                        {
                            c.Item().Text(Fmt(tp.TempsPassage)).FontSize(7);
                            // Cumulative passage time on top, with the single-lap time smaller and
                            // greyer below it.
                            c.Item().Text(Fmt(tp.TempsTour)).FontSize(6).FontColor(Colors.Grey.Darken1);
                        });
                    }
                    else
                    {
                        cell.Text(string.Empty);
                    }
                }
            }
        });
    }

    private static void EnTete(TableCellDescriptor h, string texte)
        => h.Cell().Background(Colors.Grey.Lighten2).Border(.3f).BorderColor(Colors.Grey.Lighten1)
            .Padding(2).AlignCenter().Text(texte).FontSize(8).Bold();

    private static IContainer Cellule(TableDescriptor table, bool pair)
    {
        var c = table.Cell().Border(.3f).BorderColor(Colors.Grey.Lighten1);
        if (pair) c = c.Background(Colors.Grey.Lighten4);
        return c.Padding(2).AlignCenter();
    }

    private static IContainer CelluleDossard(TableDescriptor table, bool pair)
    {
        var c = table.Cell().Border(.3f).BorderColor(Colors.Grey.Lighten1);
        if (pair) c = c.Background(Colors.Grey.Lighten4);
        return c.Padding(2).AlignCenter();
    }

    /// <summary>
    /// Truncates to whole hours or minutes: 1 h 5 min 7 s gives 1h05'07" and 42 min 9 s gives
    /// 42'09".
    /// </summary>
    private static string Fmt(TimeSpan t) => t >= TimeSpan.FromHours(1)
        ? $"{(int)t.TotalHours}h{t.Minutes:00}'{t.Seconds:00}\""
        : $"{(int)t.TotalMinutes}'{t.Seconds:00}\"";
}
