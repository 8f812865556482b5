/*
 * Builds a team-ranking document: one table row per team, with that team's riders listed beneath
 * its club name. Generer sets up the A4 page with an optional watermark, then hands the header to
 * Entete and the body to Tableau. Tableau styles its header cells through EnTete and its body
 * cells through Cell. The finished document goes to ApercuRendu.Rendre, and the DocumentApercu it
 * returns is passed back to the caller.
 */
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using DrareTo.Application.Classements;
using DrareTo.Application.Reporting;

namespace DrareTo.Reporting;

/// <summary>Classement par équipe en PDF QuestPDF — une ligne par équipe avec la liste de ses coureurs
/// dessous. Officieux : filigrane. Rendu PDF + aperçus via ApercuRendu.</summary>
public sealed class ClassementEquipeReport : IClassementEquipeReport
{
    private static readonly CultureInfo Fr = ReportElements.Fr;

    /// <summary>
    /// The static constructor sets the QuestPDF licence once for this type, before Generer can
    /// build its first document.
    /// </summary>
    static ClassementEquipeReport() => QuestPDF.Settings.License = LicenseType.Community;

    public DocumentApercu Generer(EnTeteClassement entete,
        IReadOnlyList<LigneClassementEquipe> equipes, bool auxPoints,
        byte[]? logo = null, bool officieux = false)
    {
        var document = QuestPDF.Fluent.Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(1.4f, Unit.Centimetre);
                page.DefaultTextStyle(x => x.FontSize(9));
                // The foreground layer is drawn over the header, content and footer, so the
                // watermark sits above the table on every page.
                if (officieux) page.Foreground().Element(ReportElements.FiligraneOfficieux);
                page.Header().Element(c => Entete(c, entete, logo));
                page.Content().PaddingVertical(10).Element(c => Tableau(c, equipes, auxPoints));
                page.Footer().Element(ReportElements.PiedDePage);
            });
        });

        return ApercuRendu.Rendre(document);
    }

    private static void Entete(IContainer container, EnTeteClassement e, byte[]? logo) =>
        container.Column(col =>
        {
            // The property pattern skips the logo both when it is null and when it is an empty
            // array.
            if (logo is { Length: > 0 })
                col.Item().AlignCenter().Height(60).Image(logo).FitHeight();

            col.Item().Text("CLASSEMENT PAR EQUIPE").FontSize(15).Bold().AlignCenter();
            col.Item().PaddingTop(10).Text($"Date : {e.Date:dd/MM/yy}").FontSize(9);
            if (!string.IsNullOrWhiteSpace(e.Organisateur))
                col.Item().Text("Organisateur - Organiser : " + e.Organisateur).FontSize(9);
            // An empty or whitespace Lieu leaves just the race name; otherwise Lieu "A" and
            // NomCourse "B" give "A - B".
            var epreuve = string.IsNullOrWhiteSpace(e.Lieu) ? e.NomCourse : $"{e.Lieu} - {e.NomCourse}";
            col.Item().Text("Epreuve - Race : " + epreuve).FontSize(9);
        });

    /// <summary>Une ligne par équipe : place, club en bleu foncé, points/temps,
    /// puis la liste de ses coureurs (dossard, nom, rang ou temps).</summary>
    private static void Tableau(IContainer container, IReadOnlyList<LigneClassementEquipe> equipes, bool auxPoints)
    {
        // An empty list prints this message instead of a table that would have only headers.
        if (equipes.Count == 0)
        {
            container.Text("Aucun classement par équipe (option non activée ou équipes incomplètes).")
                .Italic().FontColor(Colors.Grey.Medium);
            return;
        }

        container.Table(table =>
        {
            // The middle column takes whatever page width is left after the fixed 50 and 80 point
            // columns.
            table.ColumnsDefinition(c =>
            {
                c.ConstantColumn(50);    // place (équipe)
                c.RelativeColumn();      // club + coureurs
                c.ConstantColumn(80);    // points / temps (équipe)
            });

            table.Header(h =>
            {
                EnTete(h).AlignCenter().Text("Place").Bold().FontSize(10);
                EnTete(h).Text("Equipe").Bold().FontSize(10);
                EnTete(h).AlignRight().Text(auxPoints ? "Points" : "Temps").Bold().FontSize(10);
            });

            // Each team fills exactly three cells in column order, so adding or removing a cell
            // here shifts every later row.
            foreach (var eq in equipes)
            {
                Cell(table).AlignCenter().Text(eq.Rang.ToString(Fr));
                Cell(table).Column(col =>
                {
                    col.Item().Text(eq.Club).FontColor(Colors.Blue.Darken3);
                    // In points mode each rider shows their own rank in brackets; otherwise it
                    // shows their own time.
                    var detail = string.Join("  -  ", eq.Coureurs.Select(l => auxPoints
                        ? $"{l.Coureur.Dossard} {l.Coureur.Nom} ({l.Rang})"
                        : $"{l.Coureur.Dossard} {l.Coureur.Nom} ({l.Coureur.Temps:hh\\:mm\\:ss})"));
                    col.Item().Text(detail).FontSize(7).FontColor(Colors.Grey.Darken2);
                });
                // The team time uses whole TotalHours so that totals over a day are not wrapped:
                // 26 h 5 min 3 s prints "26:05:03".
                Cell(table).AlignRight().Text(auxPoints
                    ? eq.TotalPoints.ToString(Fr)
                    : $"{(int)eq.TotalTemps.TotalHours:00}:{eq.TotalTemps:mm\\:ss}");
            }
        });
    }

    /// <summary>
    /// Returns a styled but empty header cell, so the caller can still choose its alignment and
    /// text.
    /// </summary>
    private static IContainer EnTete(TableCellDescriptor h) =>
        h.Cell().BorderBottom(1).BorderColor(Colors.Grey.Medium).PaddingBottom(4).PaddingHorizontal(2);

    private static IContainer Cell(TableDescriptor table) =>
        table.Cell().PaddingVertical(4).PaddingHorizontal(2);
}
