/*
 * Builds the two-page official result report as a PDF and hands it to ApercuRendu.Rendre. Generer
 * counts the starters, then fills page one (header, medical check, race fields, categories,
 * referee panel, notices) and page two (jury decisions, starter count, place and date, signature
 * boxes) inside a single QuestPDF column split by a page break. The small helpers (Case,
 * ChampLabel, ChampBox, EnTete, CelluleArbitre, Signature) give boxes and cells one border and
 * font style. The logo bytes and the library licence are set once, when the type is first used.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using DrareTo.Application.Classements;
using DrareTo.Application.Reporting;

namespace DrareTo.Reporting;

/// <summary>
/// Dossier officiel (état de résultat) transmis pour homologation : la page 1 porte l'en-tête, le
/// contrôle médical, les informations de l'épreuve et le collège des arbitres ; la page 2 porte les
/// décisions du jury, le nombre de partants et les signatures.
/// </summary>
public sealed class DossierOfficielReport : IDossierOfficielReport
{
    /// <summary>
    /// Every number and date in the report is formatted with this culture, so it must stay
    /// consistent with the one DateLongue relies on.
    /// </summary>
    private static readonly CultureInfo Fr = ReportElements.Fr;

    /// <summary>
    /// Read once at type initialisation; null means the header shows an empty 110-point slot
    /// instead of the logo.
    /// </summary>
    private static readonly byte[]? LogoFfc = ChargerLogo();

    /// <summary>
    /// The licence has to be set before any Document.Create call, and the static constructor
    /// guarantees that for every use of this class.
    /// </summary>
    static DossierOfficielReport()
    {
        QuestPDF.Settings.License = LicenseType.Community;
    }

    /// <summary>
    /// Copies the embedded resource into a byte array so QuestPDF can reuse it for every report. A
    /// missing resource or any exception yields null rather than breaking report generation.
    /// </summary>
    private static byte[]? ChargerLogo()
    {
        try
        {
            using var flux = typeof(DossierOfficielReport).Assembly.GetManifestResourceStream(
                "DrareTo.Reporting.Assets.logo_ffc.jpg");
            if (flux is null) return null;
            using var memoire = new MemoryStream();
            flux.CopyTo(memoire);
            return memoire.ToArray();
        }
        catch
        {
            return null;
        }
    }

    public DocumentApercu Generer(
        EnTeteClassement entete, DossierOfficielData data, ClassementCourse classement)
    {
        // The starter count includes riders outside the classification: for example 42 scratch
        // entries plus 3 unclassified gives 45 on page two.
        int partants = classement.Scratch.Count + classement.HorsClassement.Count;

        return ApercuRendu.Rendre(Document.Create(container =>
        {
            container.Page(page =>
            {
                // A single page descriptor holds both pages; the explicit PageBreak below starts
                // page two, and the footer is drawn on each page.
                page.Size(PageSizes.A4);
                page.Margin(1f, Unit.Centimetre);
                page.DefaultTextStyle(x => x.FontSize(9));

                page.Content().Column(col =>
                {
                    PageUn(col, entete, data);
                    // Forces the decisions table onto a new page even when page one has space
                    // left.
                    col.Item().PageBreak();
                    PageDeux(col, entete, data, partants);
                });

                page.Footer().AlignCenter().Text(t =>
                {
                    t.Span(
                        "Copyright © Editeur - 2026 - Contacts informations : Editeur - 01.00.00.00.00 - info@editeur.example\n")
                        .FontSize(7).FontColor(Colors.Grey.Darken1);
                    t.Span("Imprimé par R-Cycling").FontSize(7).FontColor(Colors.Grey.Darken1);
                });
            });
        }));
    }

    /// <summary>
    /// Page 1 : logo FFC et titre, contrôle médical, informations de l'épreuve, catégories,
    /// collège des arbitres et avis importants.
    /// </summary>
    private static void PageUn(ColumnDescriptor col, EnTeteClassement e, DossierOfficielData data)
    {
        // --- Logo FFC + titre -----------------------------------------------------
        col.Item().Row(row =>
        {
            // An empty byte array is treated like a missing logo, because the pattern requires a
            // length above zero.
            if (LogoFfc is { Length: > 0 })
                row.ConstantItem(110f).AlignLeft().AlignMiddle()
                    .Height(48f)
                    .Image(LogoFfc)
                    .FitHeight();
            else
                row.ConstantItem(110f);

            row.RelativeItem().Column(c =>
            {
                c.Item().Text("ETAT DE RESULTAT " + e.Discipline.ToUpper(Fr))
                    .FontSize(20).Bold().AlignCenter();
                c.Item().PaddingTop(4f).Text(
                    "A transmettre dans les 48 heures qui suivent l'épreuve pour HOMOLOGATION aux instances concernèes\n" +
                    "selon le niveau de l'épreuve dont dépend l'organisateur")
                    .FontSize(8).AlignCenter();
            });

            // Same width as the logo slot so the title column stays centred on the page whether or
            // not the logo is drawn.
            row.ConstantItem(110f); // équilibre visuel
        });

        // --- Contrôle médical (OUI / NON) ------------------------------------------
        col.Item().PaddingTop(18f).Row(row =>
        {
            row.ConstantItem(160f).AlignMiddle().Text("CONTRÔLE MEDICAL").FontSize(10);
            // Exactly one of the two boxes is ticked: OUI when ControleMedical is true, NON
            // otherwise.
            Case(row, data.ControleMedical);
            row.ConstantItem(40f).AlignMiddle().PaddingLeft(4f).Text("OUI").FontSize(10);
            Case(row, !data.ControleMedical);
            row.ConstantItem(40f).AlignMiddle().PaddingLeft(4f).Text("NON").FontSize(10);
            row.RelativeItem();
        });

        // --- Infos course ----------------------------------------------------------
        col.Item().PaddingTop(12f).Row(row =>
        {
            ChampLabel(row, "Date de l'épreuve", 120f);
            // A fixed 150-point box followed by a 10-point gap keeps the left column aligned with
            // the comité régional row below.
            ChampBox(row, DateLongue(e.Date), 150f);
            row.ConstantItem(10f);
            ChampLabel(row, "Titre de l'épreuve", 110f);
            // Width 0 makes ChampBox use a relative item, so the title takes all the remaining
            // width.
            ChampBox(row, e.NomCourse, 0f);
        });

        col.Item().PaddingTop(6f).Row(row =>
        {
            ChampLabel(row, "Comité régional", 120f);
            // Null optional fields are printed as empty boxes so the form layout stays the same.
            ChampBox(row, data.ComiteRegional ?? string.Empty, 150f);
            row.ConstantItem(10f);
            ChampLabel(row, "Lieu de l'épreuve", 110f);
            ChampBox(row, e.Lieu ?? string.Empty, 0f);
        });

        col.Item().PaddingTop(6f).Row(row =>
        {
            ChampLabel(row, "Nom de l'organisateur", 120f);
            ChampBox(row, e.Organisateur ?? string.Empty, 0f);
        });

        col.Item().PaddingTop(6f).Row(row =>
        {
            ChampLabel(row, "Catégories", 120f);
            row.RelativeItem().Border(0.8f).BorderColor(Colors.Grey.Darken1).Padding(4f).Column(c =>
            {
                // Each line appears only when its list has entries; with both lists empty the
                // bordered box is still drawn, empty.
                if (data.Series.Count > 0)
                    c.Item().Text("Séries sportives : " + string.Join(" - ", data.Series))
                        .FontSize(8).AlignCenter();
                if (data.Categories.Count > 0)
                    c.Item().Text("Catégories d'âge : " + string.Join(" - ", data.Categories))
                        .FontSize(8).AlignCenter();
            });
        });

        // --- Pavé des arbitres (président + titulaires + juge d'arrivée + motos + chrono + anti-dopage) ------
        col.Item().PaddingTop(18f).Element(c => CollegeArbitres(c, data.Officiels));

        // --- Avis d'envoi ------------------------------------------------------------
        col.Item().PaddingTop(24f).Text("AVIS IMPORTANT :").Bold().FontSize(8).Underline();
        col.Item().Text(
            "- Les états de résultats des épreuves des calendriers UCI et FFC doivent obligatoirement " +
            "être informatisés. Accompagnés de la liste des partants (nom, prénom, équipe, N° de licence). " +
            "Ces documents doivent être envoyés par le Président du Jury des Arbitres au siège fédéral " +
            "dans les meilleurs délais. Un double sera établi pour le comité intéressé.")
            .FontSize(7.5f);
        col.Item().PaddingTop(4f).Text(
                "- Les états de résultats des épreuves du calendrier régional doivent être transmis au comité " +
                "régional concerné pour homologation.")
            .FontSize(7.5f);
    }

    private static void CollegeArbitres(IContainer container, IReadOnlyList<OfficielLigne> officiels)
    {
        // Each queue holds the officials whose Role contains the keyword, in input order. Matching
        // is by substring, so one official whose role contains two keywords can appear in two
        // rows.
        var presidents = File(officiels, "Président");
        var titulaires = File(officiels, "titulaire");
        var juges = File(officiels, "Juge");
        var motos = File(officiels, "moto");
        var chrono = File(officiels, "hronom"); // chronométreur
        var antidopage = File(officiels, "ntidopage");

        // Ordre et libellés figés par le modèle réglementaire.
        var lignes = new (string Libelle, OfficielLigne? Officiel)[]
        {
            ("Président de jury", Pop(presidents)),
            ("Arbitre titulaire", Pop(titulaires)),
            ("Arbitre titulaire", Pop(titulaires)),
            ("Juge à l'arrivée", Pop(juges)),
            ("Arbitre moto", Pop(motos)),
            ("Arbitre moto", Pop(motos)),
            ("Arbitre moto", Pop(motos)),
            ("Chronométreur", Pop(chrono)),
            ("Chronométreur", Pop(chrono)),
            ("Agent de contrôle anti-dopage", Pop(antidopage)),
        };

        container.Border(1f).BorderColor(Colors.Grey.Darken1).Column(outer =>
        {
            outer.Item().Background(Colors.Grey.Lighten3).Padding(4f).Text("LE COLLEGE DES ARBITRES")
                .Bold().FontSize(11).AlignCenter();

            outer.Item().Table(table =>
            {
                table.ColumnsDefinition(c =>
                {
                    c.RelativeColumn(2.2f); // Fonction
                    c.RelativeColumn(3f);   // NOM Prénom
                    c.RelativeColumn(2f);   // Comité régional
                    c.RelativeColumn(2f);   // Qualification
                });

                table.Header(h =>
                {
                    EnTete(h, string.Empty);
                    EnTete(h, "NOM Prénom");
                    EnTete(h, "Comité régional");
                    EnTete(h, "Qualification");
                });

                foreach (var (libelle, o) in lignes)
                {
                    // Only the anti-dopage label (29 characters) exceeds 22 and drops to size 7 so
                    // it fits the 2.2-unit column; the other labels stay at 9.
                    CelluleArbitre(table).Text(libelle).Bold().FontSize(libelle.Length > 22 ? 7 : 9);
                    CelluleArbitre(table).AlignCenter().Text(o?.NomPrenom ?? string.Empty);
                    CelluleArbitre(table).AlignCenter().Text(o?.ComiteRegional ?? string.Empty);
                    CelluleArbitre(table).AlignCenter().Text(o?.Qualification ?? string.Empty);
                }
            });
        });
    }

    /// <summary>
    /// Page 2 : décisions du jury (<paramref name="data"/>.<see cref="DossierOfficielData.Faits"/>
    /// suivis d'une zone vide de saisie manuelle), déclaration des arbitres avec le nombre de
    /// partants, lieu et date, puis signatures.
    /// </summary>
    private static void PageDeux(
        ColumnDescriptor col, EnTeteClassement e, DossierOfficielData data, int partants)
    {
        // A null list is treated as no decisions, so the table still renders with only its header
        // and the blank area.
        var faits = data.Faits ?? System.Array.Empty<FaitDossier>();

        // --- Décisions du jury (tableau unique) -----------------------------------
        col.Item().Border(1f).BorderColor(Colors.Grey.Darken1).Column(outer =>
        {
            outer.Item().Padding(4f).Text("Décisions prises par le jury des arbitres")
                .Bold().FontSize(12).AlignCenter();

            outer.Item().Table(table =>
            {
                table.ColumnsDefinition(c =>
                {
                    c.ConstantColumn(46f); // Pénal.
                    c.ConstantColumn(90f); // UCI id
                    c.RelativeColumn(2f);  // NOM Prénom
                    c.RelativeColumn(5f);  // Commentaire
                });

                table.Header(h =>
                {
                    EnTete(h, "Pénal.");
                    EnTete(h, "UCI id");
                    EnTete(h, "NOM Prénom");
                    EnTete(h, "Commentaire");
                });

                // Each fact fills one four-cell row; Penalite shows as an X in the first column.
                foreach (var f in faits)
                {
                    CelluleArbitre(table).AlignCenter().Text(f.Penalite ? "X" : string.Empty);
                    CelluleArbitre(table).AlignCenter().Text(f.UciId);
                    CelluleArbitre(table).Text(f.NomPrenom);
                    CelluleArbitre(table).Text(f.Commentaire);
                }

                // Une ligne vide à saisir à la main, même sans faits — hauteur minimale fixe.
                for (int i = 0; i < 4; i++)
                    table.Cell().Border(0.5f).BorderColor(Colors.Grey.Lighten1)
                        .MinHeight(360f);
            });
        });

        // --- Déclaration des arbitres ----------------------------------------------
        col.Item().PaddingTop(16f).Row(row =>
        {
            row.RelativeItem().AlignMiddle().Text(
                "Les soussignés, Arbitres de la course et Juge à l'arrivée certifient la sincèrité des " +
                "résultats mentionnés au tableau ci-contre et déclarent que les coureurs ont pris le " +
                "départ au nombre de :")
                .FontSize(8);
            // Shows the value computed in Generer, scratch plus unclassified riders.
            row.ConstantItem(90f).Border(1f).BorderColor(Colors.Grey.Darken1).Height(34f)
                .AlignCenter().AlignMiddle()
                .Text(partants.ToString(Fr)).FontSize(16);
        });

        col.Item().PaddingTop(14f).Row(row =>
        {
            row.ConstantItem(24f).AlignMiddle().Text("A,").FontSize(9);
            row.RelativeItem().Border(1f).BorderColor(Colors.Grey.Darken1).Height(28f)
                .AlignCenter().AlignMiddle().Text(e.Lieu ?? string.Empty).FontSize(9);
            row.ConstantItem(40f).AlignMiddle().AlignCenter().Text("Le,").FontSize(9);
            // Short numeric date here, unlike the long form DateLongue produces for page one.
            row.RelativeItem().Border(1f).BorderColor(Colors.Grey.Darken1).Height(28f)
                .AlignCenter().AlignMiddle()
                .Text(e.Date.ToString("dd/MM/yyyy", Fr)).FontSize(9);
        });

        col.Item().PaddingTop(20f).Row(row =>
        {
            // Signature appends a relative column plus a 16-point spacer, so the three signature
            // boxes share the width equally with gaps between them.
            Signature("Signature des 3 arbitres", ref row);
            Signature("Signature du juge à l'arrivée", ref row);

            // Added inline without a spacer so no gap is left at the right edge.
            row.RelativeItem().Column(c =>
            {
                c.Item().AlignCenter().Text("Signature du chronométreur").FontSize(8);
                c.Item().PaddingTop(4f).Border(1f).BorderColor(Colors.Grey.Darken1).Height(120f);
            });
        });
    }

    /// <summary>
    /// Case-insensitive substring filter copied into a new list, so Pop can consume it without
    /// touching the caller's list.
    /// </summary>
    private static List<OfficielLigne> File(IReadOnlyList<OfficielLigne> officiels, string motcle) =>
        officiels.Where(o => o.Role.Contains(motcle, System.StringComparison.OrdinalIgnoreCase)).ToList();

    /// <summary>
    /// Removes and returns the first entry, so successive calls on one queue walk the officials in
    /// input order; an empty queue gives null, which renders as blank cells.
    /// </summary>
    private static OfficielLigne? Pop(List<OfficielLigne> file)
    {
        if (file.Count == 0) return null;
        var v = file[0];
        file.RemoveAt(0);
        return v;
    }

    /// <summary>Case à cocher minimale du modèle réglementaire (X centré dans un carré bordé).</summary>
    private static void Case(RowDescriptor row, bool coche)
    {
        // The 14-point item holds a 12×12 bordered square, leaving a little space before the
        // OUI/NON label.
        row.ConstantItem(14f).AlignMiddle().Height(12f).Width(12f).Border(1f).BorderColor(Colors.Black)
            .AlignCenter().AlignMiddle().Text(coche ? "X" : string.Empty).FontSize(8).Bold();
    }

    private static void ChampLabel(RowDescriptor row, string label, float largeur) =>
        row.ConstantItem(largeur).AlignMiddle().Text(label).FontSize(9);

    /// <summary>
    /// A positive width gives a fixed-size box; zero or a negative width gives a relative item that
    /// takes the rest of the row.
    /// </summary>
    private static void ChampBox(RowDescriptor row, string valeur, float largeur)
    {
        IContainer cellule;
        if (largeur > 0f)
            cellule = row.ConstantItem(largeur);
        else
            cellule = row.RelativeItem();

        cellule.Border(0.8f).BorderColor(Colors.Grey.Darken1).Padding(4f).MinHeight(20f).AlignMiddle()
            .Text(valeur).FontSize(9).AlignCenter();
    }

    /// <summary>
    /// Pairs each signature column with its trailing spacer so callers cannot forget the gap.
    /// </summary>
    private static void Signature(string titre, ref RowDescriptor row)
    {
        row.RelativeItem().Column(c =>
        {
            c.Item().AlignCenter().Text(titre).FontSize(8);
            c.Item().PaddingTop(4f).Border(1f).BorderColor(Colors.Grey.Darken1).Height(120f);
        });
        row.ConstantItem(16f);
    }

    private static void EnTete(TableCellDescriptor h, string texte) =>
        h.Cell().Border(0.5f).BorderColor(Colors.Grey.Darken1).Background(Colors.Grey.Lighten3)
            .Padding(3f).AlignCenter().Text(texte).Bold().FontSize(9);

    /// <summary>
    /// Shared by the referee and decision tables; returns the container so callers can add
    /// alignment before the text.
    /// </summary>
    private static IContainer CelluleArbitre(TableDescriptor table) =>
        table.Cell()
            .Border(0.5f).BorderColor(Colors.Grey.Lighten1)
            .PaddingVertical(6f).PaddingHorizontal(4f).AlignMiddle();

    /// <summary>
    /// Capitalises only the first letter of the month name and keeps the day and year as formatted.
    /// If the formatted string does not split into exactly three space-separated parts, it is
    /// returned unchanged.
    /// </summary>
    private static string DateLongue(System.DateOnly date)
    {
        // "24 Décembre 2025" — mois en toutes lettres avec majuscule initiale.
        string[] parts = date.ToString("d MMMM yyyy", Fr).Split(' ');
        if (parts.Length == 3 && parts[1].Length > 0)
            parts[1] = char.ToUpper(parts[1][0], Fr) + parts[1][1..];
        return string.Join(' ', parts);
    }
}
