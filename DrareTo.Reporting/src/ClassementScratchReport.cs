using System.Globalization;
using DrareTo.Application.Classements;
using DrareTo.Application.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace DrareTo.Reporting;

public sealed class ClassementScratchReport : IClassementScratchReport
{
    static readonly CultureInfo Fr = ReportElements.Fr;
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Loaded once per process; a missing or unreadable resource yields null so the header falls
    /// back to text only rather than failing the report.
    /// </summary>
    static readonly byte[]? LogoFfc = ChargerLogo();

    static byte[]? ChargerLogo()
    {
        // Any read failure is swallowed to keep the logo optional; the result is cached in
        // LogoFfc, so a failure is never retried.
        try
        {
            using var s = typeof(ClassementScratchReport).Assembly
                .GetManifestResourceStream("DrareTo.Reporting.Assets.logo_ffc.jpg");
            if (s is null) return null;
            using var ms = new MemoryStream(); s.CopyTo(ms);
            return ms.ToArray();
        }
        catch { return null; }
    }

    /// <summary>
    /// QuestPDF refuses to render without a license choice, so it is set before any document of
    /// this type is built.
    /// </summary>
    static ClassementScratchReport() { QuestPDF.Settings.License = LicenseType.Community; }

    // Largeurs de colonnes (pt), partagées entre l'en-tête et les lignes.
    const float WRang = 24, WDoss = 26, WUci = 64, WCatSer = 48;
    /// <summary>
    /// Only counted in the fixed widths and column list when afficherTours is true; the header,
    /// column definitions and both row loops must test the same flag or cells shift columns.
    /// </summary>
    const float WTours = 34;            // colonne Tours, affichée a posteriori
    const float WTemps = 54, WEcart = 46;
    const float PadH = 2;
    const float BaseFont = 8, MinFont = 5;

    public DocumentApercu Generer(EnTeteClassement entete, IReadOnlyList<LigneClassement> scratch,
        double? distanceKm, IReadOnlyList<CoureurArrivee> horsClassement,
        IReadOnlyDictionary<int, string> catSerParEngagement,
        bool afficherTours = false, bool officieux = false)
    {
        // Moyenne calculée à partir du premier classé (distance / temps vainqueur).
        var moyenne = Moyenne(distanceKm, scratch);

        var doc = QuestPDF.Fluent.Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(1.2f, Unit.Centimetre);
                page.DefaultTextStyle(x => x.FontSize(8));

                if (officieux)
                    page.Foreground().Element(ReportElements.FiligraneOfficieux);
                page.Header().Element(c => Entete(c, entete, distanceKm, moyenne));
                page.Content().PaddingVertical(8).Column(col => Tableau(col, scratch, horsClassement, catSerParEngagement, afficherTours));
                page.Footer().Element(ReportElements.PiedDePage);
            });
        });

        return ApercuRendu.Rendre(doc);
    }

    // En-tête : texte bien visible au centre, logo FFC à droite par-dessus.
    // Champs bien espacés et alignés sur une grille de contenu unique.
    static void Entete(IContainer c, EnTeteClassement e, double? distanceKm, double? moyenne)
    {
        var logo = LogoFfc;
        bool aLogo = logo is not null && logo.Length > 0;

        if (aLogo)
        {
            c.Layers(layers =>
            {
                // Calque 1 : le texte dans toute la zone d'en-tête (gras, lisible).
                layers.PrimaryLayer().Element(x => EnteteTexte(x, e, distanceKm, moyenne));
                // Calque 2 : le logo seul, aligné à droite, premier plan.
                layers.Layer().AlignTop().AlignRight().Width(85)
                    .Image(logo!).FitWidth();
            });
        }
        else
        {
            EnteteTexte(c, e, distanceKm, moyenne);
        }
    }

    // Champs de l'en-tête (libellés en français puis traduction en anglais)
    // sur une seule grille de contenu, espacés en deux rangées nettes.
    static void EnteteTexte(IContainer c, EnTeteClassement e, double? distanceKm, double? moyenne)
    {
        c.Column(col =>
        {
            col.Item().Text("CLASSEMENT DE LA COURSE")
                .FontSize(15).Bold().AlignCenter();
            col.Item().Text("RACE CLASSIFICATION")
                .FontSize(13).Bold().AlignCenter();

            // Rangée 1 : Date … Organisateur … Distance
            col.Item().PaddingTop(10).Text($"Date : {e.Date:dd/MM/yy}").FontSize(9);
            col.Item().Row(row =>
            {
                row.RelativeItem().Text($"Organisateur - Organiser : {e.Organisateur}").FontSize(9);
                if (distanceKm is > 0)
                    row.ConstantItem(180).AlignRight().Text($"Distance : {distanceKm.Value.ToString("0.#", Inv)} km").FontSize(9);
            });

            // Rangée 2 : Épreuve … Moyenne
            col.Item().Row(row =>
            {
                var epreuve = string.IsNullOrWhiteSpace(e.Lieu) ? e.NomCourse : $"{e.Lieu} - {e.NomCourse}";
                row.RelativeItem().Text($"Epreuve - Race : {epreuve}").FontSize(9);
                if (moyenne is > 0)
                    row.ConstantItem(180).AlignRight().Text($"Moyenne - Average : {moyenne.Value.ToString("0.###", Inv)}km/h").FontSize(9);
            });
        });
    }

    static void Tableau(ColumnDescriptor col,
        IReadOnlyList<LigneClassement> lignes, IReadOnlyList<CoureurArrivee> horsClassement,
        IReadOnlyDictionary<int, string> catSerParEngagement, bool afficherTours)
    {
        // Largeur imposée : la page A4 utile est d'environ 510 pt (21 cm - 1,2 + 1,2
        // par côté). Hors nom et club (les deux colonnes élastiques), les colonnes
        // totalisent ~262 pt ; on remplit donc les ~248 pt restants ici, en deux
        // colonnes élastiques proportionnelles, pour que le tableau occupe toute la
        // largeur sans dépendre de l'estimation QuestPDF ni déborder sur la droite.
        float fixes = 262f + (afficherTours ? WTours : 0f);
        // Example: without Tours, 510 - 262 = 248 pt, giving Nom 138.9 pt and Club 109.1 pt; with
        // Tours, 510 - 296 = 214 pt.
        float elastique = 510f - fixes;
        float wNom = elastique * 0.56f;
        float wClub = elastique * 0.44f;

        col.Item().PaddingTop(8).Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                c.ConstantColumn(WRang);
                c.ConstantColumn(WDoss);
                c.ConstantColumn(WUci);
                c.ConstantColumn(wNom);
                c.ConstantColumn(wClub);
                c.ConstantColumn(WCatSer);
                if (afficherTours) c.ConstantColumn(WTours);
                c.ConstantColumn(WTemps);
                c.ConstantColumn(WEcart);
            });

            table.Header(h =>
            {
                // En-têtes en gras, corps 8, sans encadré.
                EnTete(h, "Rg"); EnTete(h, "Dos."); EnTete(h, "UCI Id");
                EnTete(h, "NOM Prénom"); EnTete(h, "Club"); EnTete(h, "Cat./Sér.");
                if (afficherTours) EnTete(h, "Tours");
                EnTete(h, "Temps"); EnTete(h, "Écart");
            });

            // Holds the raw text of the previous row's gap, not what was printed, so a run of
            // three equal gaps shows the value once followed by two ditto marks.
            string precedenteEcart = string.Empty;
            int zebra = 0;
            foreach (var l in lignes)
            {
                // The per-engagement override wins; otherwise category and series are joined,
                // skipping blanks.
                string catSerCellule = catSerParEngagement.TryGetValue(l.Coureur.EngagementId, out var cs)
                    ? cs : CatSer(l);
                // The counter carries on into the non-finisher loop so striping stays continuous
                // across both sections.
                bool pair = (++zebra) % 2 == 0;
                Cell(table, pair).Text(l.Rang.ToString(Fr));
                Cell(table, pair).Text(l.Coureur.Dossard.ToString(Fr));
                Cell(table, pair).Text(l.Coureur.UciId ?? string.Empty).FontSize(Taille(l.Coureur.UciId, WUci));
                Cell(table, pair).Text(l.Coureur.Nom).FontSize(Taille(l.Coureur.Nom, wNom));
                Cell(table, pair).Text(l.Coureur.Club).FontSize(Taille(l.Coureur.Club, wClub));
                Cell(table, pair).Text(catSerCellule).FontSize(Taille(catSerCellule, WCatSer));
                if (afficherTours) Cell(table, pair).Text(l.Coureur.Tours.ToString(Fr));
                Cell(table, pair).Text(Temps(l.Coureur.Temps));
                string ecartTexte = Ecart(l);
                // Écart identique au précédent : guillemet de répétition.
                string ecartAffiche = ecartTexte.Length > 0 && ecartTexte == precedenteEcart ? "\"" : ecartTexte;
                Cell(table, pair).Text(ecartAffiche);
                precedenteEcart = ecartTexte;
            }

            // DNF/DSQ/DNS/DNR : mêmes colonnes, code de statut au rang, temps et écart vides.
            foreach (var c in horsClassement)
            {
                string catSerCell = catSerParEngagement.TryGetValue(c.EngagementId, out var cs)
                    ? cs
                    : string.Join("-", new[] { c.Categorie, c.Serie }.Where(s => !string.IsNullOrWhiteSpace(s)));
                bool pair = (++zebra) % 2 == 0;
                var statutCode = MoteurClassement.CodeStatut(c.Statut);
                // The status code sits in the rank column, so it is sized against that column's
                // width.
                Cell(table, pair).Text(statutCode).FontSize(Taille(statutCode, 20.400002f)).Bold();
                Cell(table, pair).Text(c.Dossard.ToString(Fr));
                Cell(table, pair).Text(c.UciId ?? string.Empty).FontSize(Taille(c.UciId, WUci));
                Cell(table, pair).Text(c.Nom).FontSize(Taille(c.Nom, wNom));
                Cell(table, pair).Text(c.Club).FontSize(Taille(c.Club, wClub));
                Cell(table, pair).Text(catSerCell).FontSize(Taille(catSerCell, WCatSer));
                if (afficherTours) Cell(table, pair).Text(string.Empty);
                Cell(table, pair).Text(string.Empty);
                Cell(table, pair).Text(string.Empty);
            }
        });
    }

    // Taille de police pour qu'un texte tienne dans la cellule sur une seule
    // ligne. QuestPDF ne propose pas d'ajustement auto ; on estime la largeur du
    // texte d'après une table d'avances proportionnelles approximant la police
    // par défaut (avancées en fraction de la taille : majuscules larges, chiffres
    // moyens, minuscules étroites). On trouve la plus grande taille entre 5 et 8
    // telle que le texte tienne dans la colonne moins son rembourrage. Les noms
    // longs se réduisent alors de façon visible plutôt que de tronquer ou de
    // faire un retour forcé. Heuristique pure (pas de mesure réelle de police) :
    // plafond 8, plancher 5, marge 2 pt par côté de rembourrage.
    static float Taille(string? texte, float largeurColonne)
    {
        // Null or empty text keeps the base size and never reaches the division.
        if (string.IsNullOrEmpty(texte)) return BaseFont;

        // Largeur utile : colonne moins le rembourrage horizontal de chaque côté,
        // moins une marge de détente pour que l'estimation à l'avance fixe ne
        // bouscule pas un texte qui tiendrait en limite.
        float utile = (largeurColonne - 2 * PadH) * 0.97f;

        // Somme des avances fractionnaires proportionnelles.
        float largeur = 0f;
        foreach (char ch in texte!) largeur += Avance(ch);

        if (largeur <= 0f) return BaseFont;

        // Since the advances are fractions of the font size, width = size * sum, so this is the
        // size that exactly fills the cell. Example: 20 capitals sum to 13.6; 58.2 / 13.6 ≈ 4.28,
        // clamped up to 5.
        float taille = utile / largeur;
        if (taille > BaseFont) return BaseFont;
        if (taille < MinFont) return MinFont;
        return taille;
    }

    // Avance d'un caractère en fraction de la taille de police : les majuscules
    // sont les plus larges, les chiffres moyens, les minuscules les plus étroites.
    static float Avance(char ch)
    {
        if (char.IsUpper(ch)) return 0.68f;
        if (char.IsDigit(ch)) return 0.56f;
        if (ch == ' ') return 0.28f;
        if (char.IsLower(ch)) return 0.50f;
        return 0.45f;
    }

    static double? Moyenne(double? distanceKm, IReadOnlyList<LigneClassement> scratch)
    {
        // No average without a positive distance or a first-placed line; the first line is taken
        // as the winner, so the list must be ordered by rank.
        if (distanceKm is not > 0 || scratch.Count == 0) return null;
        var temps = scratch[0].Coureur.Temps;
        // A zero or negative winner time gives no average instead of infinity; the header then
        // omits the line because of its > 0 test.
        return temps > TimeSpan.Zero ? distanceKm.Value / temps.TotalHours : null;
    }

    static string CatSer(LigneClassement l) =>
        string.Join("-", new[] { l.Coureur.Categorie, l.Coureur.Serie }.Where(s => !string.IsNullOrWhiteSpace(s)));

    /// <summary>
    /// Hours come from TotalHours so rides over 24 h do not wrap. Example: 1 d 2 h 5 min 3 s gives
    /// 26h05'03".
    /// </summary>
    static string Temps(TimeSpan t) => $"{(int)t.TotalHours:00}h{t.Minutes:00}'{t.Seconds:00}\"";

    /// <summary>
    /// Rank 1 has no gap; a lap deficit takes precedence over the time gap, and a zero time gap
    /// prints nothing.
    /// </summary>
    static string Ecart(LigneClassement l) => l.Rang == 1 ? string.Empty
        : l.EcartTours > 0 ? $"{l.EcartTours} tour{(l.EcartTours > 1 ? "s" : "")}"
        : l.Ecart > TimeSpan.Zero ? $"{(int)l.Ecart.TotalMinutes:00}'{l.Ecart.Seconds:00}\"" : string.Empty;

    // En-tête de colonne : gras, corps 8, rembourrage 2 pt, sans encadré.
    static void EnTete(TableCellDescriptor h, string texte) =>
        h.Cell().Padding(2).Text(texte).Bold().FontSize(8);

    // Cellule de données sans encadré, avec une fine séparation horizontale grise
    // et une zébrure très légère (gris 4 sur une ligne sur deux). Rembourrage
    // raisonnable (2 pt) pour garder des lignes plus denses.
    static IContainer Cell(TableDescriptor table, bool pair = false)
    {
        var c = table.Cell()
            .BorderBottom(0.3f).BorderColor(Colors.Grey.Lighten2);
        // Background is applied before padding so the stripe covers the whole cell, padding
        // included.
        if (pair) c = c.Background(Colors.Grey.Lighten4);
        return c.PaddingVertical(2).PaddingHorizontal(PadH);
    }
}
