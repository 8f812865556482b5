using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using DrareTo.Application;
using DrareTo.Application.Classements;
using DrareTo.Application.Depart;
using DrareTo.Application.Reporting;

namespace DrareTo.Reporting;

/// <summary>Génère le PDF du classement officiel d'une course.</summary>
public sealed class ClassementReport : IClassementReport
{
    /// <summary>Culture de mise en forme des nombres et des temps.</summary>
    static readonly CultureInfo Fr = ReportElements.Fr;

    static ClassementReport()
    {
        // Set once, in the static constructor, before any document of this class is built.
        QuestPDF.Settings.License = LicenseType.Professional;
    }

    /// <inheritdoc />
    public DocumentApercu Generer(EnTeteClassement entete, ClassementCourse classement,
        bool afficherTours = false,
        SectionsClassement sections = SectionsClassement.Scratch | SectionsClassement.Categories
            | SectionsClassement.Series | SectionsClassement.Equipes | SectionsClassement.HorsClassement,
        bool serieAvantCategorie = false, bool imbrique = false, bool officieux = false,
        AbreviationsReference? abreviations = null)
    {
        var abrev = abreviations ?? AbreviationsReference.Aucune;

        var document = Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(1.4f, Unit.Centimetre);
                page.DefaultTextStyle(x => x.FontSize(9));

                if (officieux)
                    page.Foreground().Element(ReportElements.FiligraneOfficieux);

                page.Header().Element(c => ReportElements.Entete(c, entete, "Classement officiel"));

                bool avecHors = sections.HasFlag(SectionsClassement.HorsClassement);
                var horsCat = GrouperHors(classement.HorsClassement, c => c.Categorie);
                var horsSer = GrouperHors(classement.HorsClassement, c => c.Serie);

                page.Content().PaddingVertical(8).Column(col =>
                {
                    col.Spacing(14f);

                    if (sections.HasFlag(SectionsClassement.Scratch))
                    {
                        Section(col, "Classement scratch");
                        TableClassement(col, classement.Scratch, ColonnesCatSer.Toutes, afficherTours,
                            avecHors ? classement.HorsClassement : null, abrev);
                    }

                    // The nested layout needs both Categories and Series; with only one of them
                    // the flat layout below is used.
                    if (imbrique && sections.HasFlag(SectionsClassement.Categories)
                        && sections.HasFlag(SectionsClassement.Series))
                    {
                        if (serieAvantCategorie)
                            RuptureImbriquee(col, classement, afficherTours, avecHors,
                                c => c.Serie, "Série", c => c.Categorie, "Catégorie");
                        else
                            RuptureImbriquee(col, classement, afficherTours, avecHors,
                                c => c.Categorie, "Catégorie", c => c.Serie, "Série");
                    }
                    else if (serieAvantCategorie)
                    {
                        if (sections.HasFlag(SectionsClassement.Series)) ParSerie();
                        if (sections.HasFlag(SectionsClassement.Categories)) ParCategorie();
                    }
                    else
                    {
                        if (sections.HasFlag(SectionsClassement.Categories)) ParCategorie();
                        if (sections.HasFlag(SectionsClassement.Series)) ParSerie();
                    }

                    // The team section is skipped entirely, title included, when the list is
                    // empty, unlike the other sections which print "Aucun coureur.".
                    if (sections.HasFlag(SectionsClassement.Equipes) && classement.Equipes.Count > 0)
                    {
                        Section(col, "Classement par équipe");
                        TableEquipe(col, classement.Equipes);
                    }

                    void ParCategorie() => DimensionDisposition(col, classement.ParCategorie, horsCat,
                        "Catégorie", ColonnesCatSer.Serie, avecHors, afficherTours, abrev);

                    void ParSerie() => DimensionDisposition(col, classement.ParSerie, horsSer,
                        "Série", ColonnesCatSer.Categorie, avecHors, afficherTours, abrev);
                });

                page.Footer().Element(ReportElements.PiedDePage);
            });
        });

        return ApercuRendu.Rendre(document);
    }

    /// <summary>Affiche un intitulé de section dans une colonne.</summary>
    static void Section(ColumnDescriptor col, string titre)
    {
        col.Item().Text(titre).Bold().FontSize(11).FontColor(Colors.Green.Darken3);
    }

    /// <summary>Affiche un intitulé de sous-section, en retrait.</summary>
    static void SousSection(ColumnDescriptor col, string titre)
    {
        col.Item().PaddingLeft(14).Text(titre).FontSize(10).SemiBold().FontColor(Colors.Green.Darken1);
    }

    /// <summary>Parcourt chaque rupture principale puis, dans chacune, chaque rupture secondaire.</summary>
    static void RuptureImbriquee(ColumnDescriptor col, ClassementCourse classement,
        bool afficherTours, bool avecHors,
        Func<CoureurArrivee, string> principal, string libellePrincipal,
        Func<CoureurArrivee, string> secondaire, string libelleSecondaire)
    {
        var horsClasses = avecHors
            ? classement.HorsClassement
            : Array.Empty<CoureurArrivee>();

        // Keys come from ranked riders and from unranked ones, so a group made only of unranked
        // riders still gets its section when they are shown. Blank keys are dropped, so riders
        // with an empty category or series appear in no nested group.
        foreach (var pk in DistinctTries(
            classement.Scratch.Select(l => principal(l.Coureur))
                .Concat(horsClasses.Select(principal))))
        {
            Section(col, $"{libellePrincipal} — {pk}");

            var lignesPK = classement.Scratch.Where(l => Egale(principal(l.Coureur), pk)).ToList();
            var horsPK = horsClasses.Where(c => Egale(principal(c), pk)).ToList();

            foreach (var sk in DistinctTries(
                lignesPK.Select(l => secondaire(l.Coureur))
                    .Concat(horsPK.Select(secondaire))))
            {
                SousSection(col, $"{libelleSecondaire} — {sk}");

                // Ranks are renumbered within each secondary group, so the first rider of a
                // sub-group shows 1 whatever his scratch rank. The order is the scratch order, and
                // Ecart still uses the scratch gap, so the leader of a sub-group can show a
                // non-empty gap.
                var lignes = lignesPK.Where(l => Egale(secondaire(l.Coureur), sk))
                    .Select((l, i) => l with { Rang = i + 1 })
                    .ToList();
                var hors = horsPK.Where(c => Egale(secondaire(c), sk)).ToList();

                // No abbreviations are passed here and no category or series column is shown,
                // because both dimensions are already given by the section and sub-section titles.
                TableClassement(col, lignes, ColonnesCatSer.Aucune, afficherTours, hors);
            }
        }
    }

    /// <summary>Affiche un classement divisé par catégorie ou par série, une section par groupe.</summary>
    /// <param name="col">Colonne de rendu.</param>
    /// <param name="groupes">Groupes à afficher.</param>
    /// <param name="hors">Coureurs hors classement, regroupés par clé.</param>
    /// <param name="prefixe">Libellé de la dimension.</param>
    /// <param name="colonnes">Colonnes de catégorie et/ou de série à afficher.</param>
    /// <param name="avecHors">Affiche ou non les hors classement.</param>
    static void DimensionDisposition(ColumnDescriptor col,
        IReadOnlyList<GroupeClassement> groupes,
        IReadOnlyDictionary<string, IReadOnlyList<CoureurArrivee>> hors,
        string prefixe, ColonnesCatSer colonnes, bool avecHors, bool afficherTours,
        AbreviationsReference abrev)
    {
        // ToDictionary throws if two groups have keys that differ only by case; the lookup must
        // ignore case to match the keys of GrouperHors.
        var parCle = groupes.ToDictionary(g => g.Cle, g => g.Lignes, StringComparer.OrdinalIgnoreCase);

        // Keys from the unranked riders are added only when they are shown; otherwise a group with
        // no ranked rider would print an empty "Aucun coureur." section. The order is
        // alphabetical, ignoring case, not the order of the groups given.
        foreach (var cle in groupes.Select(g => g.Cle)
            .Concat(avecHors ? hors.Keys : Array.Empty<string>())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(c => c, StringComparer.OrdinalIgnoreCase))
        {
            Section(col, $"{prefixe} — {cle}");

            var lignes = parCle.TryGetValue(cle, out var l) ? l : Array.Empty<LigneClassement>();
            // Stays null when the unranked riders are hidden or none share this key;
            // TableClassement treats null as an empty list.
            var exclus = avecHors && hors.TryGetValue(cle, out var h) ? h : null;

            TableClassement(col, lignes, colonnes, afficherTours, exclus, abrev);
        }
    }

    /// <summary>Regroupe les coureurs exclus selon une dimension (catégorie ou série).</summary>
    static IReadOnlyDictionary<string, IReadOnlyList<CoureurArrivee>> GrouperHors(
        IReadOnlyList<CoureurArrivee> coureurs, Func<CoureurArrivee, string?> cle) =>
        coureurs
            .Where(c => !string.IsNullOrWhiteSpace(cle(c)))
            .GroupBy(c => cle(c)!, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => (IReadOnlyList<CoureurArrivee>)g.ToList(), StringComparer.OrdinalIgnoreCase);

    /// <summary>Clés non vides, sans doublon et triées, sans tenir compte de la casse.</summary>
    static IEnumerable<string> DistinctTries(IEnumerable<string?> source) =>
        source
            .Where(c => !string.IsNullOrWhiteSpace(c))
            .Select(c => c!)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(c => c, StringComparer.OrdinalIgnoreCase);

    /// <summary>Compare deux clés sans tenir compte de la casse.</summary>
    static bool Egale(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Affiche le tableau d'un bloc de lignes. <paramref name="colonnes"/> indique si les
    /// colonnes Catégorie et/ou Série doivent s'afficher.
    /// </summary>
    static void TableClassement(ColumnDescriptor col, IReadOnlyList<LigneClassement> lignes,
        ColonnesCatSer colonnes, bool afficherTours = false,
        IReadOnlyList<CoureurArrivee>? horsClasses = null,
        AbreviationsReference? abreviations = null)
    {
        bool avecCategorie = colonnes.HasFlag(ColonnesCatSer.Categorie);
        bool avecSerie = colonnes.HasFlag(ColonnesCatSer.Serie);
        var abrev = abreviations ?? AbreviationsReference.Aucune;

        horsClasses ??= Array.Empty<CoureurArrivee>();

        // An empty block still prints a line, so a section title is never left with nothing under
        // it.
        if (lignes.Count == 0 && horsClasses.Count == 0)
        {
            col.Item().Text("Aucun coureur.").Italic().FontColor(Colors.Grey.Medium);
            return;
        }

        // Nom et Club se partagent la largeur restante après les colonnes fixes.
        const float WRang = 24, WDoss = 32, WUci = 64, WCat = 34, WSer = 34, WTours = 34;
        const float WTemps = 60, WEcart = 50;
        float wFixe = WRang + WDoss + WUci + WTemps + WEcart
            + (afficherTours ? WTours : 0) + (avecCategorie ? WCat : 0) + (avecSerie ? WSer : 0);
        // Example with every optional column: 24+32+64+60+50+34+34+34 = 332 fixed, so 178 remain,
        // giving 99.68 pt for the name and 78.32 pt for the club. Adding fixed widths beyond 510
        // would make these widths negative.
        float wRestant = LargeurUtile - wFixe;
        float wNom = wRestant * 0.56f;   // part la plus large pour les longs noms
        float wClub = wRestant * 0.44f;

        col.Item().Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                c.ConstantColumn(WRang); c.ConstantColumn(WDoss); c.ConstantColumn(WUci);
                c.ConstantColumn(wNom); c.ConstantColumn(wClub);
                if (avecCategorie) c.ConstantColumn(WCat);
                if (avecSerie) c.ConstantColumn(WSer);
                if (afficherTours) c.ConstantColumn(WTours);
                c.ConstantColumn(WTemps); c.ConstantColumn(WEcart);
            });

            table.Header(h =>
            {
                EnTete(h, "Rg");
                EnTete(h, "Doss.");
                EnTete(h, "UCI Id");
                EnTete(h, "Coureur");
                EnTete(h, "Club");
                if (avecCategorie) EnTete(h, "Cat.");
                if (avecSerie) EnTete(h, "Sér.");
                if (afficherTours) EnTete(h, "Tours");
                EnTete(h, "Temps");
                EnTete(h, "Écart");
            });

            int n = 0;

            foreach (var l in lignes)
            {
                // The counter runs on through the unranked rows, so striping continues unbroken
                // after the ranked ones.
                bool pair = ++n % 2 == 0;
                Cellule(table, pair).Text(l.Rang.ToString(Fr));
                Cellule(table, pair).Text(l.Coureur.Dossard.ToString(Fr));
                Cellule(table, pair).Text(l.Coureur.UciId ?? "").FontSize(Taille(l.Coureur.UciId, WUci));
                Cellule(table, pair).Text(l.Coureur.Nom).FontSize(Taille(l.Coureur.Nom, wNom));
                Cellule(table, pair).Text(l.Coureur.Club).FontSize(Taille(l.Coureur.Club, wClub));
                CategorieEtSerie(table, pair, colonnes, abrev, l.Coureur);
                if (afficherTours) Cellule(table, pair).Text(l.Coureur.Tours.ToString(Fr));
                Cellule(table, pair).Text(Temps(l.Coureur.Temps));
                Cellule(table, pair).Text(Ecart(l));
            }

            // Coureurs hors classement : statut à la place du rang, sans temps ni écart.
            foreach (var c in horsClasses)
            {
                bool pair = ++n % 2 == 0;
                string statutCourt = MoteurClassement.CodeStatut(c.Statut);
                // The 20.4 pt width is the rank column (24 pt) less no padding beyond 3.6 pt: the
                // status code is sized to fit inside the rank column, not a column of its own. A
                // long status code shrinks to 5 pt at most and may still overflow.
                Cellule(table, pair).Text(statutCourt).Bold().FontSize(Taille(statutCourt, 20.400002f)).FontColor(Colors.Grey.Darken2);
                Cellule(table, pair).Text(c.Dossard.ToString(Fr));
                Cellule(table, pair).Text(c.UciId ?? "").FontSize(Taille(c.UciId, WUci));
                Cellule(table, pair).Text(c.Nom).FontSize(Taille(c.Nom, wNom));
                Cellule(table, pair).Text(c.Club).FontSize(Taille(c.Club, wClub));
                CategorieEtSerie(table, pair, colonnes, abrev, c);
                // One empty cell per remaining column keeps the row aligned with the header; the
                // count must match the columns defined above.
                if (afficherTours) Cellule(table, pair).Text(string.Empty);
                Cellule(table, pair).Text(string.Empty);
                Cellule(table, pair).Text(string.Empty);
            }
        });
    }

    /// <summary>
    /// Affiche les colonnes Catégorie et/ou Série d'une ligne, selon
    /// <paramref name="colonnes"/>.
    /// </summary>
    static void CategorieEtSerie(TableDescriptor table, bool pair, ColonnesCatSer colonnes,
        AbreviationsReference abrev, CoureurArrivee coureur)
    {
        if (colonnes.HasFlag(ColonnesCatSer.Categorie))
        {
            var cat = abrev.Categorie(coureur.Categorie) ?? "";
            Cellule(table, pair).Text(cat).FontSize(Taille(cat, 34));
        }
        if (colonnes.HasFlag(ColonnesCatSer.Serie))
        {
            var ser = abrev.Serie(coureur.Serie) ?? "";
            Cellule(table, pair).Text(ser).FontSize(Taille(ser, 34));
        }
    }

    /// <summary>Affiche le tableau du classement par équipe.</summary>
    static void TableEquipe(ColumnDescriptor col, IReadOnlyList<LigneClassementEquipe> equipes)
    {
        col.Item().Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                c.ConstantColumn(34);
                c.RelativeColumn(3);
                c.ConstantColumn(90);
                c.RelativeColumn(2);
            });

            table.Header(h =>
            {
                EnTete(h, "Rg");
                EnTete(h, "Club");
                EnTete(h, "Total");
                EnTete(h, "Dossards");
            });

            foreach (var e in equipes)
            {
                Cell(table, e.Rang.ToString(Fr));
                Cell(table, e.Club);
                // A total in time is shown only when time is positive and points are zero;
                // otherwise points are shown, even when both are zero. Hours are counted in full,
                // so totals of 24 h or more keep their whole days.
                Cell(table, e.TotalTemps > TimeSpan.Zero && e.TotalPoints == 0
                    ? ((long)e.TotalTemps.TotalHours).ToString("00", Fr) + ":" + e.TotalTemps.ToString(@"mm\:ss", Fr)
                    : $"{e.TotalPoints} pts");
                Cell(table, string.Join(", ", e.Coureurs.Select(x => x.Coureur.Dossard.ToString(Fr))));
            }
        });
    }

    // Largeur utile de la page, en points, partagée entre les colonnes du tableau.
    const float LargeurUtile = 510f;

    const float PadH = 3;          // 2 × Padding(3) = 6 pt de marge interne par cellule
    const float BaseFont = 9f, MinFont = 5f;   // plage de taille de police

    /// <summary>
    /// Avance approximative d'un glyphe pour une police de 1 pt, selon son type : majuscules,
    /// chiffres, espace, minuscules, autres. Approximation d'une police à espacement variable.
    /// </summary>
    static float Avance(char c) => char.IsUpper(c) ? 0.68f
        : char.IsDigit(c) ? 0.56f
        : c == ' ' ? 0.28f
        : char.IsLower(c) ? 0.50f
        : 0.45f;

    /// <summary>Taille de police permettant au texte de tenir dans la largeur de la colonne.</summary>
    static float Taille(string? texte, float largeurColonne)
    {
        if (string.IsNullOrEmpty(texte)) return BaseFont;
        // Example: a 99.68 pt column gives (99.68 − 6) × 0.97 ≈ 90.87 pt available; a 20-letter
        // lowercase name has a width of 10 at 1 pt, so 9.09, clamped to 9.
        float dispo = (largeurColonne - PadH * 2) * 0.97f;   // 3 % de marge

        float total = 0f;
        foreach (char c in texte) total += Avance(c);

        // Guards against division by zero; every character has a positive advance, so this holds
        // only for an empty string, already handled above.
        if (total <= 0) return BaseFont;
        return Math.Clamp(dispo / total, MinFont, BaseFont);   // plafonné à 9 (pas d'étirement), planché à 5
    }

    /// <summary>Cellule d'en-tête de tableau.</summary>
    static void EnTete(TableCellDescriptor h, string texte)
    {
        h.Cell().Background(Colors.Grey.Lighten3).Padding(3).Text(texte).Bold().FontSize(8);
    }

    /// <summary>Cellule simple avec bordure basse.</summary>
    static void Cell(TableDescriptor table, string texte)
    {
        table.Cell().BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten2).Padding(3).Text(texte);
    }

    /// <summary>Cellule de données, sur fond grisé pour les lignes paires.</summary>
    static IContainer Cellule(TableDescriptor table, bool pair)
    {
        IContainer cellule = table.Cell().BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten2);
        if (pair)
            cellule = cellule.Background(Colors.Grey.Lighten4);
        return cellule.PaddingVertical(3).PaddingHorizontal(PadH);
    }

    /// <summary>Temps de course au format heures, minutes, secondes et dixièmes.</summary>
    static string Temps(TimeSpan t) => t.ToString(@"hh\:mm\:ss\.f", Fr);

    /// <summary>Écart avec le vainqueur, en tours ou en temps.</summary>
    static string Ecart(LigneClassement l)
    {
        // The winner never shows a gap, even if another rider is level with him.
        if (l.Rang == 1) return string.Empty;
        // A lap gap takes priority over the time gap.
        if (l.EcartTours > 0) return $"+{l.EcartTours} t.";
        if (l.Ecart <= TimeSpan.Zero) return string.Empty;
        // A gap of an hour or more is shown with its full hours before the minutes and
        // seconds.
        return "+" + HeurePrecise.FormaterEcartEnHeures(l.Ecart, @"mm\:ss\.f");
    }

    /// <summary>Colonnes Catégorie et/ou Série à afficher dans un tableau.</summary>
    [Flags]
    enum ColonnesCatSer
    {
        Aucune = 0,
        Categorie = 1,
        Serie = 2,
        /// <summary>
        /// Toutes must stay the union of Categorie and Serie so HasFlag finds both.
        /// </summary>
        Toutes = 3,
    }
}
