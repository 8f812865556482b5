using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using DrareTo.Application.Classements;
using DrareTo.Application.Depart;
using DrareTo.Application.Reporting;
using Document = QuestPDF.Fluent.Document;

namespace DrareTo.Reporting;

/// <summary>Classement général du contre-la-montre : coureurs classés puis hors classement.</summary>
public sealed class ClassementClmReport : IClassementClmReport
{
    /// <summary>
    /// The licence must be set before any document is created. The static constructor does this
    /// once, before the first use of the type.
    /// </summary>
    static ClassementClmReport() => QuestPDF.Settings.License = LicenseType.Professional;

    private static readonly CultureInfo Fr = ReportElements.Fr;

    /// <summary>Largeurs fixes des colonnes (points), calibrées sur la longueur des contenus.</summary>
    private const float WRang = 26f, WDoss = 34f, WUci = 66f, WCat = 34f, WSer = 34f, WInter = 92f, WTemps = 82f, WEcart = 66f, WMoy = 44f;
    private const float PadH = 3f;                 // padding horizontal de chaque cellule (gauche + droite)
    private const float BaseFont = 9f, MinFont = 4f;
    private const float LargeurUtile = 760f;       // largeur imprimable retenue en paysage A4

    /// <summary>Largeurs des colonnes variables, communes à tous les tableaux du document.</summary>
    private sealed record Largeurs(float Inter, float Uci, float Nom, float Club);

    /// <summary>Taille de police partagée par colonne : calibrée sur la cellule la plus large du
    /// document, pour que toutes les données d'une colonne s'accordent.</summary>
    private sealed record Tailles(float Cat, float Ser, float Inter, float Temps, float Ecart, float Moy);

    public DocumentApercu Generer(EnTeteClassement entete, IReadOnlyList<LigneClassementClm> lignes,
        IReadOnlyList<string> titresInters, IReadOnlyList<CoureurArrivee>? horsClasses = null, byte[]? logo = null, bool officieux = false)
        => Generer(entete, [new SectionClassementClm(null, lignes, horsClasses ?? Array.Empty<CoureurArrivee>())],
            titresInters, logo, officieux);

    public DocumentApercu Generer(EnTeteClassement entete, IReadOnlyList<SectionClassementClm> sections,
        IReadOnlyList<string> titresInters, byte[]? logo = null, bool officieux = false)
    {
        // Format paysage : nom d'épreuve et intermédiaires tiennent sur une ligne.
        var document = Document.Create(container => container.Page(page =>
        {
            // The default size matches BaseFont, so cells without an explicit size stay at 9 pt.
            page.Size(PageSizes.A4.Landscape()); page.Margin(1.2f, Unit.Centimetre); page.DefaultTextStyle(x => x.FontSize(BaseFont));
            if (officieux) page.Foreground().Element(c => ReportElements.FiligraneOfficieux(c));
            page.Header().Element(c => ReportElements.Entete(c, entete, "Classement — contre-la-montre", logo));
            page.Content().PaddingVertical(8f).Element(c => Corps(c, sections, titresInters));
            page.Footer().Element(c => ReportElements.PiedDePage(c));
        }));
        return ApercuRendu.Rendre(document);
    }

    private static void Corps(IContainer container, IReadOnlyList<SectionClassementClm> sections, IReadOnlyList<string> titresInters)
    {
        var lignes = sections.SelectMany(x => x.Lignes).ToList();
        var hors = sections.SelectMany(x => x.HorsClasses).ToList();
        // The empty message is shown only when no section holds any rider, ranked or not.
        if (lignes.Count == 0 && hors.Count == 0)
        {
            container.Text("Aucun coureur classé.").Italic().FontColor(Colors.Grey.Medium);
            return;
        }

        // Widths are worked out once for the whole document, so every section's table has the same
        // columns and they line up from one cluster to the next.
        var (wInter, wUci, wNom, wClub) = RepartirLargeurs(titresInters.Count);

        // Tailles de police calculées sur les données : chaque colonne prend la plus petite taille
        // qui fait tenir sa cellule la plus large (coureurs classés et hors classement), en estimant
        // l'avance de chaque caractère. La taille vaut pour le document entier, quelle que soit la
        // section : les clusters partagent ainsi la même police.
        var tailles = new Tailles(
            TaillePourColonne(WCat, Contenus(lignes.Select(l => l.Categorie), hors.Select(c => c.Categorie))),
            TaillePourColonne(WSer, Contenus(lignes.Select(l => l.Serie), hors.Select(c => c.Serie))),
            TaillePourColonne(wInter, lignes.SelectMany(l => l.Inters).Select(Intermediaire)),
            TaillePourColonne(WTemps, Contenus(lignes.Select(l => HeurePrecise.FormaterDuree(l.Temps)), [])),
            TaillePourColonne(WEcart, Contenus(lignes.Select(l => HeurePrecise.FormaterEcart(l.Ecart)), [])),
            TaillePourColonne(WMoy, Contenus(lignes.Select(l => VitesseMoyenne.Formater(l.MoyenneKmH)), [])));

        var largeurs = new Largeurs(wInter, wUci, wNom, wClub);

        container.Column(col =>
        {
            var premier = true;
            foreach (var section in sections)
            {
                // A section with no riders is skipped completely, and premier stays true, so the
                // first title actually printed gets no top padding.
                if (section.Lignes.Count == 0 && section.HorsClasses.Count == 0) continue;
                if (section.Titre is not null)
                    col.Item().PaddingTop(premier ? 0 : 14).BorderBottom(1).BorderColor(Colors.Grey.Darken2).PaddingBottom(2)
                       .Text(section.Titre).Bold().FontSize(12f);
                col.Item().PaddingTop(section.Titre is null ? 0 : 4).Element(c => Tableau(c, section, titresInters, largeurs, tailles));
                premier = false;
            }
        });
    }

    /// <summary>Un tableau de classement : les coureurs du cluster puis ses hors-classement, avec
    /// le même jeu de colonnes et la même taille de police, dictés par la donnée la plus large du
    /// document entier.</summary>
    private static void Tableau(IContainer container, SectionClassementClm section, IReadOnlyList<string> titresInters,
        Largeurs w, Tailles f)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                c.ConstantColumn(WRang); c.ConstantColumn(WDoss);
                // The UCI Id test must be the same in the column definitions, the header and both
                // row loops. If one of them differs, the cell count per row changes and every cell
                // after it moves into the wrong column.
                if (w.Uci > 0) c.ConstantColumn(w.Uci);
                c.ConstantColumn(w.Nom); c.ConstantColumn(w.Club);
                c.ConstantColumn(WCat); c.ConstantColumn(WSer);
                // There is one column per split title, and the header and every row must emit
                // exactly this many split cells.
                foreach (var _ in titresInters) c.ConstantColumn(w.Inter);
                c.ConstantColumn(WTemps); c.ConstantColumn(WEcart); c.ConstantColumn(WMoy);
            });
            table.Header(h =>
            {
                EnTete(h, "Rg", WRang);
                EnTete(h, "Doss.", WDoss);
                if (w.Uci > 0) EnTete(h, "UCI Id", w.Uci);
                EnTete(h, "Coureur", w.Nom);
                EnTete(h, "Club", w.Club);
                EnTete(h, "Cat.", WCat);
                EnTete(h, "Sér.", WSer);
                foreach (var titre in titresInters) EnTete(h, titre, w.Inter);
                EnTete(h, "Temps", WTemps);
                EnTete(h, "Écart", WEcart);
                EnTete(h, "km/h", WMoy);
            });

            var i = 0;
            foreach (var l in section.Lignes)
            {
                // The counter carries on from the ranked riders into the unranked ones, so the row
                // stripes alternate without a break between the two groups.
                var pair = (++i % 2 == 0);
                Cellule(table, pair).Text(l.Rang.ToString(Fr));
                Cellule(table, pair).Text(l.Dossard.ToString(Fr));
                if (w.Uci > 0) Cellule(table, pair).Text(l.UciId ?? string.Empty).FontSize(Taille(l.UciId, w.Uci));
                Cellule(table, pair).Text(l.Nom).FontSize(Taille(l.Nom, w.Nom));
                Cellule(table, pair).Text(l.Club).FontSize(Taille(l.Club, w.Club));
                Cellule(table, pair).Text(l.Categorie ?? string.Empty).FontSize(f.Cat);
                Cellule(table, pair).Text(l.Serie ?? string.Empty).FontSize(f.Ser);
                for (var k = 0; k < titresInters.Count; k++)
                {
                    // A rider with fewer splits than there are titles gets empty cells, so the row
                    // keeps its full cell count.
                    var v = k < l.Inters.Count ? Intermediaire(l.Inters[k]) : string.Empty;
                    Cellule(table, pair).Text(v).FontSize(f.Inter);
                }
                Cellule(table, pair).Text(HeurePrecise.FormaterDuree(l.Temps)).SemiBold().FontSize(f.Temps);
                Cellule(table, pair).Text(HeurePrecise.FormaterEcart(l.Ecart)).FontSize(f.Ecart);
                Cellule(table, pair).Text(VitesseMoyenne.Formater(l.MoyenneKmH)).FontSize(f.Moy);
            }
            // Hors classement : code de statut à la place du rang ; les temps ne sont pas imprimés.
            foreach (var h in section.HorsClasses.OrderBy(c => MoteurClassement.OrdreStatut(c.Statut)).ThenBy(c => c.Dossard))
            {
                var pair = (++i % 2 == 0);
                var code = MoteurClassement.CodeStatut(h.Statut);
                Cellule(table, pair).Text(code).FontSize(Taille(code, 22.1f)).Bold().FontColor(Colors.Grey.Darken2);
                Cellule(table, pair).Text(h.Dossard.ToString(Fr));
                if (w.Uci > 0) Cellule(table, pair).Text(h.UciId ?? string.Empty).FontSize(Taille(h.UciId, w.Uci));
                Cellule(table, pair).Text(h.Nom).FontSize(Taille(h.Nom, w.Nom));
                Cellule(table, pair).Text(h.Club).FontSize(Taille(h.Club, w.Club));
                Cellule(table, pair).Text(h.Categorie ?? string.Empty).FontSize(f.Cat);
                Cellule(table, pair).Text(h.Serie ?? string.Empty).FontSize(f.Ser);
                // Rows for riders without a rank still emit an empty cell for every split and for
                // Temps, Écart and km/h, which keeps the grid aligned.
                foreach (var _ in titresInters) Cellule(table, pair).Text(string.Empty);
                Cellule(table, pair).Text(string.Empty);
                Cellule(table, pair).Text(string.Empty);
                Cellule(table, pair).Text(string.Empty);
            }
        });
    }

    /// <summary>Distribue la largeur imprimable : chaque intermédiaire reçoit au plus `WInter`,
    /// les colonnes Nom et Club se partagent le reste.</summary>
    private static (float wInter, float wUci, float wNom, float wClub) RepartirLargeurs(int nbInters)
    {
        float fixeMin = WRang + WDoss + WCat + WSer + WTemps + WEcart + WMoy;
        // UCI Id : colonne retirée si les intermédiaires n'ont plus 46 pt chacun.
        foreach (var wUci in (float[])[WUci, 0f])
        {
            float dispo = LargeurUtile - fixeMin - wUci;

            // Worked example: the fixed columns total 320 pt, so with the UCI Id column dispo is
            // 760 − 320 − 66 = 374. With 3 splits, (374 − 150) / 3 ≈ 74.7 pt each, which stays
            // under the 92 pt cap. The 150 pt held back is the target for Nom and Club.
            float wInter = nbInters == 0 ? 0f : Math.Min(WInter, (dispo - 150f) / nbInters);
            // With 5 splits, (374 − 150) / 5 = 44.8, which is under 46, so the loop goes round
            // again without UCI Id. Then dispo is 440 and each split gets (440 − 150) / 5 = 58 pt.
            if (nbInters > 0 && wInter < 46f && wUci > 0) continue;                 // intermédiaires trop justes : pas d'UCI Id
            if (nbInters > 0) wInter = Math.Max(46f, wInter);
            float wNomClub = dispo - nbInters * wInter;
            if (wNomClub < 90f)
            {
                // This is reached only when nbInters > 0, because with no splits wNomClub is all
                // of dispo, at least 374 pt. So the division never sees zero. Each split keeps at
                // least 30 pt, even if Nom/Club stays under 90.
                wInter = Math.Max(30f, (dispo - 90f) / nbInters);                   // force un peu de Nom/Club si possible
                wNomClub = dispo - nbInters * wInter;
            }
            // Nom gets 56 % and Club 44 % of what remains. With 150 pt that is 84 and 66 pt.
            return (wInter, wUci, wNomClub * 0.56f, wNomClub * 0.44f);
        }
        return (46f, 0f, 60f, 40f);
    }

    /// <summary>Temps intermédiaire suivi de son rang entre parenthèses (rang omis s'il est inconnu).</summary>
    private static string Intermediaire(TempsInter i) => i.Temps is { } t
        ? i.Rang is { } r ? $"{HeurePrecise.FormaterDuree(t)} ({r})" : HeurePrecise.FormaterDuree(t)
        : string.Empty;


    /// <summary>Avance estimée d'un caractère, en multiple de la taille de police, selon sa classe :
    /// majuscule, chiffre, espace, minuscule ou autre.</summary>
    private static float Avance(char c)
        => char.IsUpper(c) ? 0.68f : char.IsDigit(c) ? 0.56f : c == ' ' ? 0.28f : char.IsLower(c) ? 0.50f : 0.45f;

    /// <summary>Contenus d'une colonne : coureurs classés puis hors classement, valeurs nulles
    /// remplacées par une chaîne vide.</summary>
    private static IEnumerable<string> Contenus(IEnumerable<string> classes, IEnumerable<string> hors)
        => classes.Concat(hors).Select(x => x ?? string.Empty);

    /// <summary>Taille de police d'une colonne : la plus petite des tailles admises par ses
    /// cellules, pour que toutes les données s'accordent sur une seule taille.</summary>
    private static float TaillePourColonne(float largeur, IEnumerable<string> contenus)
    {
        var taille = BaseFont;
        // Starting from BaseFont means a column with no content stays at 9 pt.
        foreach (var c in contenus) taille = Math.Min(taille, Taille(c, largeur));
        return taille;
    }

    /// <summary>Taille de police pour que le texte s'inscrive en une seule ligne dans la colonne,
    /// padding horizontal déduit (`PadH` × 2), plafonnée à `BaseFont` et plancher de `MinFont`.</summary>
    private static float Taille(string? texte, float largeurColonne)
    {
        // Empty or null text takes no space, so it does not bring a column's size down.
        if (string.IsNullOrEmpty(texte)) return BaseFont;
        // Worked example: for a 100 pt column the usable width is (100 − 6) × 0.9 = 84.6 pt.
        // "Dupont" is estimated at 0.68 + 5 × 0.50 = 3.18 em, which would allow 26.6 pt, so the
        // result is capped at 9.
        var utile = (largeurColonne - 2f * PadH) * 0.9f;
        // Somme des avances estimées par caractère (cf. `Avance`).
        var largeurTexte = texte.Sum(Avance);
        // Every advance is positive, so this return is reached only for text with no characters.
        if (largeurTexte <= 0f) return BaseFont;
        // With 20 capital letters (13.6 em) in an 84 pt column, t = 70.2 / 13.6 ≈ 5.2 pt. Very
        // long text stops at 4 pt and may then overflow the cell.
        var t = utile / largeurTexte;
        return t > BaseFont ? BaseFont : t < MinFont ? MinFont : t;
    }

    private static void EnTete(TableCellDescriptor h, string texte, float largeur)
        => h.Cell().Background(Colors.Grey.Lighten3).Padding(3f).Text(texte).Bold().FontSize(Math.Min(8f, Taille(texte, largeur * 0.88f)));

    private static IContainer Cellule(TableDescriptor table, bool pair)
    {
        var c = table.Cell().BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten2);
        if (pair) c = c.Background(Colors.Grey.Lighten4);
        return c.PaddingVertical(3f).PaddingHorizontal(PadH);
    }
}
