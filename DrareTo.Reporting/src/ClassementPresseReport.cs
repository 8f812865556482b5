using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using DrareTo.Application.Classements;
using DrareTo.Application.Reporting;

namespace DrareTo.Reporting;

/// <summary>
/// Feuille de pointage presse : tableau scratch des classés uniquement, sur plusieurs colonnes pour
/// tenir en un seul document (rangs 1 à N sur la première colonne puis N+1 à 2N sur la deuxième,
/// etc.). Généré par QuestPDF, format A4 portrait. `officieux = true` ajoute un
/// filigrane « OFFICIEUX » en surimpression.
/// </summary>
public sealed class ClassementPresseReport : IClassementPresseReport
{
    private static readonly System.Globalization.CultureInfo Fr = ReportElements.Fr;

    /// <summary>Nombre maximal de lignes sur une colonne avant de basculer sur la colonne suivante.</summary>
    private const int LignesParColonne = 55;

    // Largeurs des cellules. Partagées avec le calcul d'autofit.
    private const float LargeurRang = 18f;
    private const float LargeurNom = 92f;
    private const float LargeurClub = 78f;
    private const float LargeurCat = 28f;
    private const float LargeurTemps = 46f;
    private const float EcartColonnes = 14f;
    private const float PaddingH = 3f;
    private const float BaseFont = 8f;
    private const float MinFont = 4.5f;

    static ClassementPresseReport()
    {
        // The static constructor sets the QuestPDF license once, before the first document is
        // built.
        QuestPDF.Settings.License = LicenseType.Community;
    }

    public DocumentApercu Generer(EnTeteClassement entete,
        IReadOnlyList<LigneClassement> scratch,
        IReadOnlyDictionary<int, string> catSerParEngagement,
        byte[]? logo = null,
        bool officieux = false)
    {
        var pdf = Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(0.8f, Unit.Centimetre);
                page.DefaultTextStyle(x => x.FontSize(BaseFont));

                if (officieux)
                {
                    page.Foreground().Element(ReportElements.FiligraneOfficieux);
                }

                page.Header().Element(c => Entete(c, entete, logo));
                page.Content().PaddingVertical(8).Element(c => Corps(c, scratch, catSerParEngagement));
                page.Footer().Element(c => PiedDePage(c, scratch.Count));
            });
        });

        // Images and the PDF are generated separately from the same document, so the layout is
        // rendered twice.
        var images = pdf.GenerateImages(new ImageGenerationSettings
        {
            ImageFormat = ImageFormat.Png,
            RasterDpi = 150,
        }).ToList();

        return new DocumentApercu(pdf.GeneratePdf(), images);
    }

    private static void Entete(IContainer container, EnTeteClassement e, byte[]? logo)
    {
        container.Column(col =>
        {
            // An empty byte array is treated like no logo, so no image element is created.
            if (logo is not null && logo.Length > 0)
            {
                col.Item().AlignCenter().Height(70).Image(logo).FitHeight();
            }

            col.Item().Row(row =>
            {
                var nom = string.IsNullOrWhiteSpace(e.Lieu) ? e.NomCourse : $"{e.Lieu} - {e.NomCourse}";
                row.RelativeItem().Text(nom).FontSize(11);
                row.ConstantItem(160).AlignRight().Text(DateLongue(e.Date)).FontSize(11);
            });
            col.Item().PaddingTop(10).Text("CLASSEMENT SCRATCH").FontSize(16).Bold().AlignCenter();
            if (!string.IsNullOrWhiteSpace(e.Organisateur))
            {
                col.Item().PaddingTop(6).AlignRight().Text(e.Organisateur).FontSize(10);
            }
        });
    }

    private static void Corps(IContainer container,
        IReadOnlyList<LigneClassement> scratch,
        IReadOnlyDictionary<int, string> catSer)
    {
        // Chunk keeps the ranking order, so column k holds ranks 55k+1 to 55(k+1). The last column
        // may be shorter. An empty scratch list gives no columns and a body with no table.
        var colonnes = scratch.Chunk(LignesParColonne).ToList();

        container.Column(col =>
        {
            // Columns are laid out two per row, one row per page. For 130 riders this gives
            // columns of 55, 55 and 20: the first page shows ranks 1–110, and the second page
            // shows ranks 111–130 on the left.
            for (int i = 0; i < colonnes.Count; i += 2)
            {
                // The break comes before each row except the first, so no trailing blank page is
                // produced.
                if (i > 0) col.Item().PageBreak();

                col.Item().ScaleToFit().Row(row =>
                {
                    row.RelativeItem().Element(c => ColonneTable(c, colonnes[i], catSer));
                    // The gutter is fixed, and both side items are relative, so the two tables get
                    // equal widths.
                    row.ConstantItem(EcartColonnes);
                    if (i + 1 < colonnes.Count)
                        row.RelativeItem().Element(c => ColonneTable(c, colonnes[i + 1], catSer));
                    else
                        row.RelativeItem(); // colonne vide pour que les largeurs soient préservées
                });
            }
        });
    }

    private static void ColonneTable(IContainer container, IReadOnlyList<LigneClassement> lignes,
        IReadOnlyDictionary<int, string> catSer)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                // These five widths sum to 262 pt. Taille measures text against these same values,
                // so change both together.
                c.ConstantColumn(LargeurRang);
                c.ConstantColumn(LargeurNom);
                c.ConstantColumn(LargeurClub);
                c.ConstantColumn(LargeurCat);
                c.ConstantColumn(LargeurTemps);
            });

            foreach (var l in lignes)
            {
                // Rang : aligné à droite.
                Cell(table).AlignRight().Text(l.Rang.ToString(Fr));

                // Nom : taille dynamique pour tenir sur une ligne même pour les noms très longs.
                string nom = l.Coureur.Nom;
                // The 1.05 factor inflates the estimate because the name is drawn semi-bold, which
                // is wider than the regular weights the advance table approximates.
                Cell(table).Text(nom).SemiBold().FontSize(Taille(nom, LargeurNom, 1.05f));

                string club = l.Coureur.Club ?? string.Empty;
                Cell(table).Text(club).FontSize(Taille(club, LargeurClub));

                // Cat.-Ser. : tel quel depuis le dictionnaire fourni, avec repli calculé
                // quand l'engagement n'y figure pas.
                string cs = catSer.TryGetValue(l.Coureur.EngagementId, out var calcule)
                    ? calcule
                    : CategorieSerie(l);
                Cell(table).Text(cs).FontSize(Taille(cs, LargeurCat));

                // Temps d'arrivée. À +1 tour ou plus : nombre de tours de retard.
                string temps = l.EcartTours > 0
                    ? $"{l.EcartTours} tour{(l.EcartTours > 1 ? "s" : "")}"
                    : Temps(l.Coureur.Temps);
                Cell(table).AlignRight().Text(temps).FontSize(Taille(temps, LargeurTemps));
            }
        });
    }

    /// <summary>Style commun de cellule - séparateur vertical.
    /// PaddingH borne le contenu à l'intérieur de la colonne.</summary>
    private static IContainer Cell(TableDescriptor table) =>
        table.Cell().BorderVertical(0.5f).BorderColor(Colors.Grey.Lighten1)
            .PaddingVertical(2).PaddingHorizontal(PaddingH);

    /// <summary>
    /// Taille de police (d'une ligne). On estime l'avance de chaque caractère (en em) ;
    /// elle ne sert qu'à rétrécir les cellules dont le texte dépasserait (les noms très
    /// longs) — la mise en page (colonnes fixes) reste inchangée.
    /// </summary>
    private static float Taille(string texte, float largeurColonne, float securite = 1.0f)
    {
        if (string.IsNullOrEmpty(texte)) return BaseFont;
        // Usable width is the column minus both paddings, less 3% slack. For the name column: (92
        // - 6) * 0.97 ≈ 83.4 pt.
        float dispo = (largeurColonne - 2 * PaddingH) * 0.97f; // pt utiles dans la cellule
        float avance = 0f;
        foreach (var c in texte) avance += Avance(c);
        avance *= securite;
        // Every character adds a positive advance, so this guard only matters when the safety
        // factor is zero or negative.
        if (avance <= 0f) return BaseFont;
        // The estimated width is a sum of em advances, so 83.4 / 14 em gives about 5.96 pt for a
        // 14-em name. The result never exceeds BaseFont, so short text keeps 8 pt. It never drops
        // below MinFont either, so very long text can still overflow at 4.5 pt.
        return Math.Clamp(dispo / avance, MinFont, BaseFont);
    }

    private static float Avance(char c)
    {
        if (char.IsUpper(c)) return 0.68f;
        if (char.IsDigit(c)) return 0.56f;
        if (c == ' ') return 0.28f;
        if (char.IsLower(c)) return 0.50f;
        return 0.45f; // tiret, apostrophe, etc.
    }

    private static void PiedDePage(IContainer container, int total)
    {
        container.Row(row =>
        {
            row.RelativeItem().Text(t =>
            {
                t.Span("R-Cycling — page ").FontSize(8).FontColor(Colors.Grey.Medium);
                t.CurrentPageNumber().FontSize(8).FontColor(Colors.Grey.Medium);
                t.Span(" / ").FontSize(8).FontColor(Colors.Grey.Medium);
                t.TotalPages().FontSize(8).FontColor(Colors.Grey.Medium);
            });
            row.ConstantItem(140).AlignRight().Text($"{total} classé(s)").FontSize(8).FontColor(Colors.Grey.Darken1);
        });
    }

    // Repli quand le Cat.-Ser. n'est pas fourni pour l'engagement.
    private static string CategorieSerie(LigneClassement l) =>
        string.Join("-", new[] { l.Coureur.Categorie, l.Coureur.Serie }.Where(s => !string.IsNullOrWhiteSpace(s)));

    private static string Temps(TimeSpan t) =>
        $"{(int)t.TotalHours:00}h{t.Minutes:00}'{t.Seconds:00}\"";

    private static string DateLongue(DateOnly date)
    {
        var parties = date.ToString("d MMMM yyyy", Fr).Split(' ');
        // The date is split on spaces and the month is only capitalised when exactly three parts
        // come back. Any other shape is joined back unchanged.
        if (parties.Length == 3 && parties[1].Length > 0)
        {
            // Majuscule première lettre du mois (« 12 Juin 2026 »), sans casser le jour.
            parties[1] = char.ToUpper(parties[1][0], Fr) + parties[1][1..];
        }

        return string.Join(' ', parties);
    }
}
