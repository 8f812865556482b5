/*
 * Builds a portrait A4 PDF sheet of dossard labels and returns the preview made by
 * ApercuRendu.Rendre. Generer sets up the page and a four-column table, then adds one padded cell
 * per label in input order, so QuestPDF starts a new row after every fourth label. Etiquette draws
 * each label.
 */
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using DrareTo.Application.Reporting;

namespace DrareTo.Reporting;

/// <summary>
/// Feuille d'étiquettes de dossard, quatre par ligne, avec le numéro de transpondeur
/// ou la mention de son absence.
/// </summary>
public sealed class EtiquettesTranspondeursReport : IEtiquettesTranspondeursReport
{
    private static readonly CultureInfo Fr = ReportElements.Fr;

    /// <summary>
    /// Runs once before the type is first used, so the QuestPDF license is set before any document
    /// is built.
    /// </summary>
    static EtiquettesTranspondeursReport() => QuestPDF.Settings.License = LicenseType.Community;

    public DocumentApercu Generer(string titreCourse,
        IReadOnlyList<EtiquetteTranspondeur> etiquettes)
    {
        var document = Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(1, Unit.Centimetre);
                page.DefaultTextStyle(x => x.FontSize(8));

                page.Content().Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        // The four columns share the page width equally. For example, five labels
                        // give one full row and a second row holding a single label.
                        c.RelativeColumn(); c.RelativeColumn();
                        c.RelativeColumn(); c.RelativeColumn();
                    });

                    foreach (var e in etiquettes)
                        table.Cell().Padding(3).Element(cell => Etiquette(cell, e));
                });
            });
        });

        return ApercuRendu.Rendre(document);
    }

    private static void Etiquette(IContainer container, EtiquetteTranspondeur e)
    {
        // Vert pâle quand la puce est attribuée, jaune quand le dossard est sans puce.
        bool aPuce = !string.IsNullOrWhiteSpace(e.Transpondeur);
        var fond = aPuce ? Colors.Green.Lighten5 : Colors.Yellow.Lighten4;

        // Each label is at least 48 points tall, drawn inside the 3-point padding that Generer
        // gives its cell.
        container.Background(fond).Border(0.8f).BorderColor(Colors.Grey.Medium)
            .MinHeight(48).Padding(5).Column(col =>
            {
                col.Item().AlignCenter().Text(t =>
                {
                    t.Span(e.Dossard.ToString(Fr) + "  -  ").SemiBold();
                    // Trim removes the stray space when either Nom or Prenom is empty.
                    t.Span((e.Nom + " " + e.Prenom).Trim());
                });
                col.Item().AlignCenter().Text(e.Club ?? string.Empty)
                    .FontSize(7).FontColor(Colors.Grey.Darken1);

                if (aPuce)
                    col.Item().PaddingTop(3).AlignCenter()
                        .Text("Transp. N° : " + e.Transpondeur).FontSize(11).SemiBold();
                else
                    col.Item().PaddingTop(3).AlignCenter()
                        .Text("PAS DE TRANSPONDEUR").FontSize(7).Italic()
                        .FontColor(Colors.Grey.Darken2);
            });
    }
}
