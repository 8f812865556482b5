/*
 * Builds an A4 PDF of the commissaires' communiqué and returns it as bytes. It has the shared
 * header and footer, two titled text blocks, and a signature box on the right.
 */
using DrareTo.Application.Classements;
using DrareTo.Application.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace DrareTo.Reporting;

/// <summary>Communiqué imprimable : communiqué, faits de course, signature.</summary>
public sealed class CommuniqueReport : ICommuniqueReport
{
    /// <summary>
    /// Sets QuestPDF's global license setting to Community before this class builds any document.
    /// </summary>
    static CommuniqueReport() { QuestPDF.Settings.License = LicenseType.Community; }

    public byte[] Generer(EnTeteClassement entete, string communique, string faitsDeCourse)
    {
        var doc = QuestPDF.Fluent.Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4); page.Margin(1.4f, Unit.Centimetre);
                page.DefaultTextStyle(x => x.FontSize(10));
                page.Header().Element(c => ReportElements.Entete(c, entete, "Communiqué des commissaires"));
                page.Content().PaddingVertical(8).Column(col =>
                {
                    col.Spacing(14);
                    Bloc(col, "Communiqué", communique);
                    Bloc(col, "Faits de course", faitsDeCourse);
                    col.Item().PaddingTop(24).Row(row =>
                    {
                        // This empty relative item takes up the remaining width, so the 220 pt
                        // signature column sits against the right margin.
                        row.RelativeItem();
                        row.ConstantItem(220).Column(c =>
                        {
                            c.Item().Text("Le président du jury").FontSize(9).SemiBold();
                            // The 34 pt padding sits outside the top border, which leaves blank
                            // space above the line for a handwritten signature.
                            c.Item().PaddingTop(34).BorderTop(0.5f).BorderColor(Colors.Grey.Medium)
                                .Text("Signature").FontSize(8).FontColor(Colors.Grey.Medium);
                        });
                    });
                });
                page.Footer().Element(ReportElements.PiedDePage);
            });
        });
        return doc.GeneratePdf();
    }

    /// <summary>
    /// When the text is blank or whitespace only, the block prints "Néant." in grey, so each
    /// section always shows something.
    /// </summary>
    static void Bloc(ColumnDescriptor col, string titre, string texte)
    {
        col.Item().Text(titre).FontSize(12).Bold().FontColor(Colors.Green.Darken3);
        col.Item().BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten1).PaddingBottom(6)
            .Text(string.IsNullOrWhiteSpace(texte) ? "Néant." : texte)
            .FontColor(string.IsNullOrWhiteSpace(texte) ? Colors.Grey.Medium : Colors.Black);
    }
}
