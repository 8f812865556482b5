/*
 * Builds an A4 PDF safety sheet for a race course. The page has a shared header and footer from
 * ReportElements. Its content column holds green section titles, the distance, lap length and lap
 * count, blank labelled lines to fill in by hand, an optional list of officials, and two signature
 * blocks side by side. Generer assembles the QuestPDF document and returns what ApercuRendu.Rendre
 * produces from it. Each private helper appends one styled element to the descriptor it receives,
 * so the order of the calls sets the order on the page.
 */
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using DrareTo.Application.Classements;
using DrareTo.Application.Reporting;

namespace DrareTo.Reporting;

/// <summary>Dossier sécurité — fiche sécurité route du dispositif.</summary>
public sealed class DossierSecuriteReport : IDossierSecuriteReport
{
    /// <summary>
    /// Sets QuestPDF's process-wide licence setting once, before this class is first used, so every
    /// generation here runs with it already set.
    /// </summary>
    static DossierSecuriteReport()
    {
        QuestPDF.Settings.License = LicenseType.Professional;
    }

    /// <summary>
    /// Shared French culture from ReportElements, used here to format the lap count.
    /// </summary>
    private static readonly CultureInfo Fr = ReportElements.Fr;

    public DocumentApercu Generer(EnTeteClassement entete, DossierSecuriteData data)
    {
        var document = Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(1.4f, Unit.Centimetre);
                page.DefaultTextStyle(x => x.FontSize(10));

                page.Header().Element(c => ReportElements.Entete(c, entete, "Dossier sécurité — fiche sécurité route"));

                page.Content().PaddingVertical(8).Column(col =>
                {
                    col.Spacing(12);

                    Section(col, "Épreuve");
                    col.Item().Text(t =>
                    {
                        // The "0.#" format keeps at most one decimal and drops a trailing zero:
                        // 42.0 prints "42 km" and 12.34 prints "12.3 km".
                        Champ(t, "Distance totale", $"{data.DistanceKm:0.#} km");
                        Champ(t, "Circuit", $"{data.DistanceTourKm:0.#} km");
                        Champ(t, "Nombre de tours", data.NombreDeTours.ToString(Fr));
                    });

                    Section(col, "Responsables");
                    LigneAComplete(col, "Directeur de course");
                    LigneAComplete(col, "Responsable sécurité");
                    LigneAComplete(col, "Médecin / secours");

                    Section(col, "Dispositif");
                    LigneAComplete(col, "Nombre de signaleurs");
                    LigneAComplete(col, "Véhicules (ouverture / fermeture)");
                    LigneAComplete(col, "Liaison radio / téléphone");
                    LigneAComplete(col, "Points sensibles du parcours");

                    Section(col, "Horaires");
                    LigneAComplete(col, "Mise en place du dispositif");
                    LigneAComplete(col, "Heure de départ");
                    LigneAComplete(col, "Heure d'arrivée prévue");

                    // When the list is empty, the whole officials section is left out, including
                    // its title.
                    if (data.Officiels.Count > 0)
                    {
                        Section(col, "Collège des arbitres");
                        foreach (var o in data.Officiels)
                            col.Item().Text($"• {o.Role} : {o.NomPrenom}").FontSize(9);
                    }

                    // Both signature blocks are relative items, so they share the row width
                    // equally below a 20-point gap.
                    col.Item().PaddingTop(20).Row(row =>
                    {
                        Signature(row, "Le directeur de course");
                        Signature(row, "Le responsable sécurité");
                    });
                });

                page.Footer().Element(ReportElements.PiedDePage);
            });
        });

        return ApercuRendu.Rendre(document);
    }

    private static void Section(ColumnDescriptor col, string titre) =>
        col.Item().Text(titre).FontSize(11).Bold().FontColor(Colors.Green.Darken3);

    private static void Champ(TextDescriptor t, string cle, string valeur)
    {
        t.Span($"{cle} : ").SemiBold();
        // The trailing spaces separate consecutive fields that share one text line.
        t.Span($"{valeur}     ");
    }

    private static void LigneAComplete(ColumnDescriptor col, string libelle) =>
        col.Item().Row(row =>
        {
            row.ConstantItem(220).Text($"{libelle} :").FontSize(9);
            // Empty text in a relatively sized item with a bottom border draws a blank underline
            // across the width left after the 220-point label.
            row.RelativeItem().PaddingBottom(2).BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten1).Text(string.Empty);
        });

    private static void Signature(RowDescriptor row, string fonction)
    {
        row.RelativeItem().Column(c =>
        {
            c.Item().Text(fonction).FontSize(9).SemiBold();
            // The 34-point top padding leaves room above the rule for a handwritten signature.
            c.Item().PaddingTop(34).BorderTop(0.5f).BorderColor(Colors.Grey.Medium)
                .Text("Signature").FontSize(8).FontColor(Colors.Grey.Medium);
        });
        // A fixed 20-point spacer follows each block, so the last one also pads the right edge of
        // the row.
        row.ConstantItem(20);
    }
}
