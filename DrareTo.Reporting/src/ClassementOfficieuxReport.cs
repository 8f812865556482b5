/*
 * Builds an unofficial ranking document with one rider per row and renders it both as PDF bytes
 * and as 150 dpi PNG page images, returned together in a DocumentApercu. Generer lays out the
 * page: Entete writes the title block, Corps the table and Pied the footer. The table's column
 * widths are constants that Corps also passes to Taille. Taille estimates a text's width from
 * per-character advances (Avance) and returns a smaller font size so long chip IDs, names, clubs
 * and categories fit their fixed-width cells. PaddingH is shared by Cell and Taille, so both must
 * use the same padding.
 */
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using DrareTo.Application.Classements;
using DrareTo.Application.Reporting;

namespace DrareTo.Reporting;

/// <summary>Classement officieux en PDF QuestPDF — style FFC : un coureur par ligne,
/// colonnes Pl./Dos./Puce/Nom/Club/Cat.-Série/Tours/Temps/Écart. Largeurs de colonnes fixes,
/// taille de police ajustée par cellule pour que le texte tienne ; PDF + aperçus PNG.</summary>
public sealed class ClassementOfficieuxReport : IClassementOfficieuxReport
{
    private static readonly CultureInfo Fr = ReportElements.Fr;

    // Largeurs fixes (pt, QuestPDF) — somme = 544 pt (≈ 19,2 cm), dans la largeur utile A4 avec marges de 0,8 cm.
    private const float LPlace = 24, LDossard = 28, LPuce = 46, LNom = 124, LClub = 114,
                        LCat = 66, LTours = 30, LTemps = 60, LEcart = 52;
    /// <summary>
    /// Taille subtracts this padding twice from a column width, so it has to match the padding that
    /// Cell applies.
    /// </summary>
    private const float PaddingH = 3f;   // padding horizontal du cadrage cellule (pt, par côté)
    /// <summary>
    /// This is both the page's default text size and the ceiling that Taille can return.
    /// </summary>
    private const float BaseFont = 8f;
    private const float MinFont = 5f;

    /// <summary>
    /// The static constructor sets the QuestPDF licence once, before Generer creates any document.
    /// </summary>
    static ClassementOfficieuxReport() => QuestPDF.Settings.License = LicenseType.Community;

    public DocumentApercu Generer(EnTeteClassement entete,
        IReadOnlyList<LigneOfficieuse> lignes,
        string? sousTitre = "Transpondeurs — classement provisoire")
    {
        var document = QuestPDF.Fluent.Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(0.8f, Unit.Centimetre);
                page.DefaultTextStyle(x => x.FontSize(BaseFont));

                page.Header().Element(c => Entete(c, entete, sousTitre));
                page.Content().PaddingVertical(8).Element(c => Corps(c, lignes));
                page.Footer().Element(c => Pied(c, lignes.Count));
            });
        });

        // GenerateImages yields one PNG per page, and ToList collects them before the PDF bytes
        // are produced.
        var images = document.GenerateImages(new ImageGenerationSettings
        {
            ImageFormat = ImageFormat.Png,
            RasterDpi = 150,
        }).ToList();

        return new DocumentApercu(document.GeneratePdf(), images);
    }

    private static void Entete(IContainer container, EnTeteClassement e, string? sousTitre) =>
        container.Column(col =>
        {
            col.Item().Text("CLASSEMENT OFFICIEUX").FontSize(15).Bold().AlignCenter();
            col.Item().Text(sousTitre).FontSize(9).AlignCenter().FontColor(Colors.Grey.Darken1);

            col.Item().PaddingTop(8).Row(row =>
            {
                var epreuve = string.IsNullOrWhiteSpace(e.Lieu) ? e.NomCourse : $"{e.Lieu} - {e.NomCourse}";
                row.RelativeItem().Text(epreuve).FontSize(10);
                // The date is written with a four-digit year and the shared culture.
                row.ConstantItem(150).AlignRight().Text(e.Date.ToString("dd/MM/yyyy", Fr)).FontSize(10);
            });

            if (!string.IsNullOrWhiteSpace(e.Organisateur))
                col.Item().Text("Organisateur : " + e.Organisateur).FontSize(9).FontColor(Colors.Grey.Darken1);
        });

    private static void Corps(IContainer container, IReadOnlyList<LigneOfficieuse> lignes)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                c.ConstantColumn(LPlace);    // Pl.
                c.ConstantColumn(LDossard);  // Dos.
                c.ConstantColumn(LPuce);     // Puce
                c.ConstantColumn(LNom);      // Nom
                c.ConstantColumn(LClub);     // Club
                c.ConstantColumn(LCat);      // Cat./Sér.
                c.ConstantColumn(LTours);    // Tours
                c.ConstantColumn(LTemps);    // Temps
                c.ConstantColumn(LEcart);    // Écart
            });

            table.Header(header =>
            {
                Entete(header, "Pl.", right: true);
                Entete(header, "Dos.", right: true);
                Entete(header, "Puce");
                Entete(header, "Nom");
                Entete(header, "Club");
                Entete(header, "Cat./Sér.");
                Entete(header, "Tours", right: true);
                Entete(header, "Temps", right: true);
                Entete(header, "Écart", right: true);
            });

            // Fond alterné (une ligne sur deux) + traits horizontaux fins pour le cadrage.
            int i = 0;
            // The counter is read before it is incremented, so the first row (i = 0) is white, the
            // second is grey, and so on.
            foreach (var l in lignes)
            {
                var fond = i++ % 2 == 1 ? Colors.Grey.Lighten4 : Colors.White;
                // Each rider fills exactly nine cells in the order declared above; a missing cell
                // would shift every later row.
                Cell(table, fond).AlignRight().Text(l.Rang.ToString(Fr)).SemiBold();
                Cell(table, fond).AlignRight().Text(l.Dossard.ToString(Fr));
                Cell(table, fond).Text(l.Puce).FontSize(Taille(l.Puce, LPuce));
                // The 1.05 factor enlarges the estimate for this semi-bold column, so names shrink
                // slightly sooner than the other columns.
                Cell(table, fond).Text(l.Nom).SemiBold().FontSize(Taille(l.Nom, LNom, 1.05f));
                Cell(table, fond).Text(l.Club).FontSize(Taille(l.Club, LClub));
                var cat = CatSerie(l);
                Cell(table, fond).Text(cat).FontSize(Taille(cat, LCat));
                Cell(table, fond).AlignRight().Text(l.Tours.ToString(Fr));
                Cell(table, fond).AlignRight().Text(l.Temps);
                Cell(table, fond).AlignRight().Text(l.Ecart);
            }
        });
    }

    private static void Entete(TableCellDescriptor header, string texte, bool right = false)
    {
        var c = header.Cell().BorderBottom(1).BorderColor(Colors.Grey.Medium)
            .PaddingVertical(3).PaddingHorizontal(3);
        (right ? c.AlignRight() : c).Text(texte).Bold().FontSize(8);
    }

    private static IContainer Cell(TableDescriptor table, string fond) =>
        table.Cell().Background(fond).BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten2)
            .PaddingVertical(2).PaddingHorizontal(PaddingH);

    /// <summary>Catégorie et série jointes par un tiret, en ignorant les valeurs vides.</summary>
    private static string CatSerie(LigneOfficieuse l)
    {
        // Values that are null or only whitespace are dropped: Categorie "S1" with an empty Serie
        // gives "S1", and both filled give "S1-A".
        return string.Join("-", new[] { l.Categorie, l.Serie }.Where(s => !string.IsNullOrWhiteSpace(s)));
    }

    /// <summary>Ajuste la taille de police en fonction de la largeur estimée du texte (somme des
    /// avances relatives des caractères) afin qu'il tienne dans la cellule. Plafond
    /// BaseFont, plancher MinFont. <paramref name="securite"/> majore l'estimation par prudence.</summary>
    private static float Taille(string texte, float largeurColonne, float securite = 1f)
    {
        if (string.IsNullOrEmpty(texte)) return BaseFont;
        // For the 46 pt chip column this gives (46 − 6) × 0.97 = 38.8 pt of usable width.
        var utile = (largeurColonne - PaddingH * 2) * 0.97f;
        float largeurA1 = 0f;
        // This sums the text's width at font size 1; for example, ten digits give 10 × 0.56 = 5.6.
        foreach (var c in texte) largeurA1 += Avance(c);
        largeurA1 *= securite;
        // Every Avance value is positive, so this guard only catches a zero or negative securite
        // and avoids dividing by zero.
        if (largeurA1 <= 0f) return BaseFont;
        var fs = utile / largeurA1;
        // The size is clamped between MinFont and BaseFont: 38.8 / 5.6 ≈ 6.93 pt for a ten-digit
        // chip, while short texts stay at 8.
        return Math.Max(MinFont, Math.Min(BaseFont, fs));
    }

    /// <summary>Largeur d'avance relative estimée d'un caractère, par taille de police 1.</summary>
    private static float Avance(char c)
    {
        // The checks run in order; letters that are neither upper nor lower case, and all symbols,
        // fall through to 0.45.
        if (char.IsUpper(c)) return 0.68f;   // majuscules
        if (char.IsDigit(c)) return 0.56f;   // chiffres
        if (c == ' ') return 0.28f;          // espace
        if (char.IsLower(c)) return 0.50f;   // minuscules
        return 0.45f;                        // ponctuation / général
    }

    /// <summary>
    /// The page number and page count are filled in at render time, while total is simply the
    /// number of rows passed in.
    /// </summary>
    private static void Pied(IContainer container, int total) =>
        container.Row(row =>
        {
            row.RelativeItem().Text(t =>
            {
                t.Span("R-Cycling — page ").FontSize(8).FontColor(Colors.Grey.Medium);
                t.CurrentPageNumber().FontSize(8).FontColor(Colors.Grey.Medium);
                t.Span(" / ").FontSize(8).FontColor(Colors.Grey.Medium);
                t.TotalPages().FontSize(8).FontColor(Colors.Grey.Medium);
            });
            row.ConstantItem(160).AlignRight()
                .Text($"{total} coureur(s) — officieux").FontSize(8).FontColor(Colors.Grey.Darken1);
        });
}
