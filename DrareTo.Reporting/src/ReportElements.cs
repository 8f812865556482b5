/*
 * Holds the pieces shared by the reports: a French culture for formatting, a diagonal "CLASSEMENT
 * OFFICIEUX" watermark, a detailed race header and a page-numbered footer. Report classes copy Fr
 * into their own static field and pass PiedDePage as their page footer.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using DrareTo.Application.Classements;

namespace DrareTo.Reporting;

/// <summary>Éléments communs aux classements officieux : filigrane, en-tête, pied de page.</summary>
internal static class ReportElements
{
    /// <summary>
    /// GetCultureInfo gives a cached, read-only culture; fr-FR supplies French day and month names
    /// and the comma as decimal separator.
    /// </summary>
    internal static readonly System.Globalization.CultureInfo Fr = System.Globalization.CultureInfo.GetCultureInfo("fr-FR");

    internal static void FiligraneOfficieux(IContainer container)
    {
        // The first byte of the colour is alpha, so the rotated text is drawn see-through over the
        // page content.
        container.AlignCenter().AlignMiddle().Rotate(-45f)
            .Text("CLASSEMENT OFFICIEUX").FontSize(54).Bold().FontColor("#55D32F2F");
    }

    internal static void Entete(IContainer container, EnTeteClassement e, string? sousTitre = null, byte[]? logo = null)
    {
        container.BorderBottom(1).BorderColor(Colors.Grey.Medium).PaddingBottom(6).Column(col =>
        {
            // A null or zero-length logo skips the image row.
            if (logo is { Length: > 0 })
                col.Item().AlignCenter().Height(60).Image(logo).FitHeight();
            // The race name always heads the block; the subtitle comes only when it is not blank.
            col.Item().Text(e.NomCourse).FontSize(16).Bold().FontColor(Colors.Blue.Darken3);
            if (!string.IsNullOrWhiteSpace(sousTitre))
                col.Item().Text(sousTitre).FontSize(12).SemiBold().FontColor(Colors.Grey.Darken3);
            col.Item().Row(row =>
            {
                // Builds the info line from optional parts. Date and Discipline are always there;
                // Lieu and "N° CodeEpreuve" are added only when not blank. All parts are joined by
                // a spaced bullet.
                var infos = new List<string>();
                if (!string.IsNullOrWhiteSpace(e.Lieu)) infos.Add(e.Lieu);
                infos.Add(e.Date.ToString("dddd d MMMM yyyy", Fr));
                infos.Add(e.Discipline);
                if (!string.IsNullOrWhiteSpace(e.CodeEpreuve)) infos.Add("N° " + e.CodeEpreuve);
                row.RelativeItem().Text(string.Join("  •  ", infos)).FontSize(9).FontColor(Colors.Grey.Darken2);
                // The organiser takes a fixed 220-point slot on the right only when set; otherwise
                // the info line uses the full width.
                if (!string.IsNullOrWhiteSpace(e.Organisateur))
                    row.ConstantItem(220).AlignRight().Text(e.Organisateur).FontSize(9).FontColor(Colors.Grey.Darken2);
            });
        });
    }

    internal static void PiedDePage(IContainer container)
    {
        // Page number and total are filled in by QuestPDF while rendering, giving text such as
        // "page 2 / 5".
        container.AlignCenter().Text(t =>
        {
            t.Span("R-Cycling — page ").FontSize(8).FontColor(Colors.Grey.Medium);
            t.CurrentPageNumber().FontSize(8).FontColor(Colors.Grey.Medium);
            t.Span(" / ").FontSize(8).FontColor(Colors.Grey.Medium);
            t.TotalPages().FontSize(8).FontColor(Colors.Grey.Medium);
        });
    }
}
