using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using DrareTo.Application.Classements;
using DrareTo.Application.Reporting;

namespace DrareTo.Reporting;

/// <summary>
/// Rapport PDF « feuille d'émargement » (A4 paysage) : tableau des engagés à faire signer,
/// ou tableau vierge à remplir à la main.
/// </summary>
public sealed class EmargementReport : IEmargementReport
{
    /// <summary>
    /// French culture for bib numbers and the long date, shared with the other reports.
    /// </summary>
    private static readonly CultureInfo Fr = ReportElements.Fr;

    // Marge horizontale des cellules, de chaque côté, en points.
    private const float PadH = 4f;

    // Largeurs des colonnes du tableau des engagés, en points.
    private const float WDoss = 34f;
    private const float WPaye = 30f;
    private const float WNom = 150f;
    private const float WClub = 120f;
    private const float WUci = 76f;
    private const float WFfc = 76f;
    private const float WCat = 66f;
    private const float WSerie = 66f;
    private const float WEmarg = 130f;

    /// <summary>
    /// Points per millimetre (72 / 25.4). Used only to size the blank grid.
    /// </summary>
    private const float MmToPt = 2.8346f;
    /// <summary>
    /// Lower bound for the computed font size. A label that still doesn't fit at this size wraps
    /// inside its cell, and the row grows past the minimum height.
    /// </summary>
    private const float MinFont = 4.5f;

    /// <summary>
    /// QuestPDF needs a licence type before it renders anything. A static constructor sets it once,
    /// before the first document is built.
    /// </summary>
    static EmargementReport()
    {
        QuestPDF.Settings.License = LicenseType.Community;
    }

    /// <summary>
    /// An empty list of riders gives a table with only its header row. The vierge flag ignores the
    /// rider list completely.
    /// </summary>
    public DocumentApercu Generer(EnTeteClassement entete, IReadOnlyList<EmargementLigne> lignes,
        IReadOnlyList<string> categories, IReadOnlyList<string> series, bool vierge,
        double hauteurLigneMm = 8.0)
    {
        // Hauteur de ligne saisie ; une valeur nulle ou négative reprend 8 mm.
        float hauteur = (float)(hauteurLigneMm <= 0 ? 8 : hauteurLigneMm);

        var document = Document.Create(container =>
        {
            container.Page(page =>
            {
                // A4 paysage avec une marge réduite à 1 cm : la feuille d'émargement a plutôt
                // besoin de lignes hautes que de marges généreuses.
                page.Size(PageSizes.A4.Landscape());
                page.Margin(1, Unit.Centimetre);
                page.DefaultTextStyle(x => x.FontSize(9));

                // The header is repeated on every page, so each sheet of a long list still shows
                // the event, date and lists.
                page.Header().Element(c => Entete(c, entete, categories, series));
                page.Content().PaddingVertical(8)
                    .Element(c =>
                    {
                        if (vierge) TableauVierge(c, hauteur);
                        else Tableau(c, lignes, hauteur);
                    });
            });
        });

        return ApercuRendu.Rendre(document);
    }

    /// <summary>
    /// En-tête : nom de l'épreuve et date longue, titre, puis séries et catégories présentes.
    /// </summary>
    private static void Entete(IContainer container, EnTeteClassement e,
        IReadOnlyList<string> categories, IReadOnlyList<string> series)
    {
        container.Column(col =>
        {
            col.Item().Row(row =>
            {
                row.RelativeItem().Text(e.NomCourse).FontSize(11);
                row.ConstantItem(160).AlignRight().Text(DateLongue(e.Date)).FontSize(11);
            });

            col.Item().PaddingTop(6).Text("FEUILLE D'EMARGEMENT")
                .FontSize(16).Bold().AlignCenter();

            col.Item().PaddingTop(6).Row(row =>
            {
                row.RelativeItem().Text($"Séries présentes : {Liste(series)}")
                    .FontSize(9).FontColor(Colors.Grey.Darken2);
                row.RelativeItem().AlignRight().Text($"Catégories présentes : {Liste(categories)}")
                    .FontSize(9).FontColor(Colors.Grey.Darken2);
            });
        });
    }

    /// <summary>
    /// An empty list shows "-" so the header never ends on a bare colon.
    /// </summary>
    private static string Liste(IReadOnlyList<string> valeurs)
        => valeurs.Count > 0 ? string.Join(", ", valeurs) : "-";

    // ------------------------------------------------------------------ Tableau

    private static void Tableau(IContainer container, IReadOnlyList<EmargementLigne> lignes,
        float hauteurMm)
    {
        container.Table(table =>
        {
            // The widths add up to 782 pt. A4 landscape less 1 cm each side leaves about 785 pt.
            // Widening a column past the 3 pt of slack overflows the page.
            table.ColumnsDefinition(c =>
            {
                c.ConstantColumn(WDoss);   // Doss.
                c.ConstantColumn(WPaye);   // Payé
                c.ConstantColumn(WNom);    // NOM Prénom
                c.ConstantColumn(WClub);   // Club
                c.ConstantColumn(WUci);    // UCI Id
                c.ConstantColumn(WFfc);    // N° licence (FFC)
                c.ConstantColumn(WCat);    // Catégorie
                c.ConstantColumn(WSerie);  // Série
                c.ConstantColumn(WEmarg);  // Émargement
                c.ConstantColumn(WDoss);   // Doss.
            });

            // En-tête du tableau
            table.Header(h =>
            {
                // Headers must stay in the same order as the column definitions and as the cells
                // added for each row.
                EnTete(h, "Doss.");
                EnTete(h, "Payé");
                EnTete(h, "NOM Prénom");
                EnTete(h, "Club");
                EnTete(h, "UCI Id");
                EnTete(h, "N° lic. FFC");
                EnTete(h, "Catégorie");
                EnTete(h, "Série");
                EnTete(h, "Émargement");
                EnTete(h, "Doss.");
            });

            foreach (var l in lignes)
            {
                // The bib appears at both ends of the row so it can be read from either side of
                // the sheet. Each row must add exactly ten cells, or every later cell shifts into
                // the wrong column.
                CellCentre(table, hauteurMm).Text(l.Dossard.ToString(Fr));
                Case(table, l.Paye, hauteurMm);

                string nom = (l.Nom + " " + l.Prenom).Trim();
                // A 1.05 factor allows for the surname being set in semibold, which is wider than
                // the regular weight the advance table estimates.
                float fNom = Taille(nom, WNom, 9f, 1.05f);
                Cell(table, hauteurMm).Text(t =>
                {
                    t.Span(l.Nom + " ").SemiBold().FontSize(fNom);
                    t.Span(l.Prenom).FontSize(fNom);
                });

                Cell(table, hauteurMm).Text(l.Club).FontSize(Taille(l.Club, WClub));
                CellCentre(table, hauteurMm).Text(l.UciId ?? string.Empty)
                    .FontSize(Taille(l.UciId, WUci));
                CellCentre(table, hauteurMm).Text(l.NumeroLicence ?? string.Empty)
                    .FontSize(Taille(l.NumeroLicence, WFfc));
                CellCentre(table, hauteurMm).Text(l.Categorie ?? string.Empty)
                    .FontSize(Taille(l.Categorie, WCat));
                CellCentre(table, hauteurMm).Text(l.Serie ?? string.Empty)
                    .FontSize(Taille(l.Serie, WSerie));

                // Left empty for the rider's signature.
                Cell(table, hauteurMm).Text(string.Empty);

                CellCentre(table, hauteurMm).Text(l.Dossard.ToString(Fr));
            }
        });
    }

    /// <summary>
    /// Tableau vierge : le nombre de lignes vides dépend de la hauteur de ligne (au moins 8 mm),
    /// avec un minimum de cinq lignes.
    /// </summary>
    private static void TableauVierge(IContainer container, float hauteurMm)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                // These widths also add up to 782 pt. They have to fit the same usable page width
                // as the entrant table.
                c.ConstantColumn(48);      // Dossard
                c.ConstantColumn(118);     // Nom
                c.ConstantColumn(108);     // Prénom
                c.ConstantColumn(WClub);   // Club
                c.ConstantColumn(WUci);    // UCI Id
                c.ConstantColumn(WFfc);    // N° licence (FFC)
                c.ConstantColumn(WCat);    // Catégorie
                c.ConstantColumn(60);      // Série
                c.ConstantColumn(110);     // Émargement
            });

            table.Header(h =>
            {
                EnTete(h, "Dossard");
                EnTete(h, "Nom");
                EnTete(h, "Prénom");
                EnTete(h, "Club");
                EnTete(h, "UCI Id");
                EnTete(h, "N° lic. FFC");
                EnTete(h, "Catégorie");
                EnTete(h, "Série");
                EnTete(h, "Émargement");
            });

            // The row count uses at least 8 mm per row, plus the cell's 4 pt padding above and
            // below. At 8 mm a row is 30.68 pt, 440 / 30.68 gives 14, and one less leaves 13 rows.
            // At 30 mm, 440 / 93.04 gives 4, less one is 3, which is raised to the minimum of 5.
            float hLigne = Math.Max(8f, hauteurMm) * MmToPt + 8f;
            int nombreLignes = Math.Max(5, (int)(440f / hLigne) - 1);
            // Nine cells per row, matching the nine columns defined above.
            for (int i = 0; i < nombreLignes; i++)
                for (int c = 0; c < 9; c++)
                    Cell(table, hauteurMm).Text(string.Empty);
        });
    }

    /// <summary>
    /// Choisit la taille de police pour qu'un libellé tienne sur une ligne dans sa colonne.
    /// Estimation grossière : chaque glyphe a une avance approximative en fraction de la taille
    /// du corps, multipliée par un coefficient de sécurité.
    /// </summary>
    /// <param name="texte">Libellé à afficher.</param>
    /// <param name="largeurColonne">Largeur de la colonne, en points.</param>
    /// <param name="baseFont">Taille à conserver quand le libellé tient à son aise.</param>
    /// <param name="securite">Coefficient multiplié à la largeur estimée.</param>
    private static float Taille(string? texte, float largeurColonne, float baseFont = 9f,
        float securite = 1f)
    {
        // An empty or null label keeps the base size.
        if (string.IsNullOrEmpty(texte)) return baseFont;

        // Largeur utile : colonne moins les marges de gauche et de droite, moins 3 % de sécurité.
        float utile = (largeurColonne - 2 * PadH) * 0.97f;

        float largeur = 0f;
        foreach (char c in texte) largeur += Avance(c);
        largeur *= securite;

        // Guards the division. It can only trigger if securite is zero or negative, since every
        // glyph advance is positive.
        if (largeur <= 0f) return baseFont;
        float taille = utile / largeur;
        if (taille > baseFont) taille = baseFont;
        return taille < MinFont ? MinFont : taille;
    }

    /// <summary>
    /// Largeur approximative d'un glyphe, en fraction de la taille du corps.
    /// </summary>
    private static float Avance(char c)
    {
        // Uppercase is checked first because names are often written in capitals, the widest case.
        if (char.IsUpper(c)) return 0.68f;
        if (char.IsDigit(c)) return 0.56f;
        if (c == ' ') return 0.28f;
        if (char.IsLower(c)) return 0.5f;
        return 0.45f; // ponctuation et autres signes
    }

    private static void EnTete(TableCellDescriptor h, string texte)
    {
        // Header cells use a smaller bold font on a grey background, separate from the 9 pt body
        // text.
        h.Cell()
            .Background(Colors.Grey.Lighten3)
            .Border(0.5f)
            .BorderColor(Colors.Grey.Lighten1)
            .Padding(3)
            .AlignCenter()
            .Text(texte)
            .FontSize(8)
            .Bold();
    }

    private static IContainer Cell(TableDescriptor table, float hauteurMm) => table.Cell()
        .Border(0.5f)
        .BorderColor(Colors.Grey.Lighten1)
        .Padding(4)
        .MinHeight(hauteurMm, Unit.Millimetre);

    private static IContainer CellCentre(TableDescriptor table, float hauteurMm) => table.Cell()
        .Border(0.5f)
        .BorderColor(Colors.Grey.Lighten1)
        .Padding(4)
        .MinHeight(hauteurMm, Unit.Millimetre)
        .AlignCenter()
        .AlignMiddle();

    /// <summary>
    /// Case « Payé » : carré centré dans la cellule, marqué d'un X quand l'engagé a payé.
    /// </summary>
    private static void Case(TableDescriptor table, bool paye, float hauteurMm) => table.Cell()
        .Border(0.5f)
        .BorderColor(Colors.Grey.Lighten1)
        .MinHeight(hauteurMm, Unit.Millimetre)
        .AlignCenter()
        .AlignMiddle()
        .Width(12)
        .Height(12)
        .Border(0.8f)
        .BorderColor(Colors.Grey.Darken1)
        .AlignCenter()
        .AlignMiddle()
        .Text(paye ? "X" : string.Empty)
        .FontSize(9)
        .Bold();

    /// <summary>
    /// The month is capitalised in the French long date. If the formatted text does not split into
    /// exactly three words, it is returned as formatted.
    /// </summary>
    private static string DateLongue(DateOnly date)
    {
        string dateTexte = date.ToString("d MMMM yyyy", Fr);
        var parts = dateTexte.Split(' ');
        return parts.Length == 3 && parts[1].Length > 0
            ? $"{parts[0]} {char.ToUpper(parts[1][0], Fr)}{parts[1][1..]} {parts[2]}"
            : dateTexte;
    }
}
