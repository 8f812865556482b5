using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using DrareTo.Application.Classements;
using DrareTo.Application.Reporting;

namespace DrareTo.Reporting;

/// <summary>
/// Liste des engagés imprimable : liste compacte sur deux colonnes.
/// Entête officiel (logo, lieu et course, date, titre, organisateur),
/// numérotation « page / total » et nombre d'engagés en pied de page.
/// </summary>
public sealed class ListeEngagesReport : IListeEngagesReport
{
    private static readonly CultureInfo Fr = ReportElements.Fr;

    // Layout serré : la liste doit tenir sur une seule page. Police 8 pt,
    // quadrillage vertical discret.

    // Largeurs des colonnes (pt). Les variantes « serrées » du nom et du club
    // servent quand l'heure et la catégorie sont toutes deux imprimées.
    private const float LargeurDossard = 22;
    private const float LargeurNom = 104;
    private const float LargeurNomSerre = 90; // cas avec heure + avec catégorie
    private const float LargeurClub = 96;
    private const float LargeurClubSerre = 80;
    private const float LargeurCat = 36;
    private const float LargeurHeure = 36;
    private const float EcartColonnes = 16;
    private const float PaddingH = 4;
    private const float BaseFont = 8;
    private const float MinFont = 4.5f;

    /// <summary>
    /// The licence is set once per process, before the first document is composed.
    /// </summary>
    static ListeEngagesReport()
    {
        // Licence QuestPDF Community.
        QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;
    }

    public DocumentApercu Generer(EnTeteClassement entete, IReadOnlyList<EngageLigne> engages, byte[]? logo = null, string titre = "LISTE DES ENGAGES")
    {
        Document document = Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(0.8f, Unit.Centimetre); // marges serrées
                page.DefaultTextStyle(x => x.FontSize(BaseFont));
                page.Header().Element(c => Entete(c, entete, logo, titre));
                page.Content().PaddingVertical(8).Element(c => Corps(c, engages));
                page.Footer().Element(c => PiedDePage(c, engages.Count));
            });
        });

        // Un rendu raster par page (150 dpi) : l'aperçu écran affiche des PNG.
        List<byte[]> images = document
            .GenerateImages(new ImageGenerationSettings { ImageFormat = ImageFormat.Png, RasterDpi = 150 })
            .ToList();

        return new DocumentApercu(document.GeneratePdf(), images);
    }

    // ------------------------------------------------------------------ entête

    private static void Entete(IContainer container, EnTeteClassement e, byte[]? logo, string titre)
    {
        container.Column(col =>
        {
            // Le logo de l'organisateur, centré au-dessus du titre quand il
            // est fourni. Sans logo, rien n'est réservé.
            if (logo is { Length: > 0 })
            {
                // The 70 pt band is reserved only when the logo has bytes. An empty array is
                // treated as no logo.
                col.Item().Height(70).AlignCenter().Image(logo).FitHeight();
            }

            col.Item().Row(row =>
            {
                // When there is no place, only the race name is shown, without a leading dash.
                string lieuCourse = string.IsNullOrWhiteSpace(e.Lieu) ? e.NomCourse : $"{e.Lieu} - {e.NomCourse}";
                row.RelativeItem().Text(lieuCourse).FontSize(11);
                row.ConstantItem(160).AlignRight().Text(DateLongue(e.Date)).FontSize(11);
            });
            // EcartColonnes (16) is reused here as the title font size.
            col.Item().PaddingTop(10).Text(titre).FontSize(EcartColonnes).Bold().AlignCenter();
            if (!string.IsNullOrWhiteSpace(e.Organisateur))
            {
                col.Item().PaddingTop(6).AlignRight().Text(e.Organisateur).FontSize(10);
            }
        });
    }

    // ------------------------------------------------------------------ corps

    private static void Corps(IContainer container, IReadOnlyList<EngageLigne> engages)
    {
        // La colonne heure n'apparaît que si une heure est renseignée ; la
        // catégorie est toujours imprimée sans heure, sinon seulement si une
        // valeur est renseignée.
        bool avecHeure = engages.Any(e => !string.IsNullOrWhiteSpace(e.Heure));
        // Any non-blank hour brings in the hour column. Category is then dropped when no entrant
        // has a category or series.
        bool avecCategorie = !avecHeure || engages.Any(e => CategorieSerie(e).Length > 0);
        var mise = new MiseEnPage(avecHeure, avecCategorie);

        // Deux colonnes pour tenir sur une seule page.
        container.MultiColumn(colonnes =>
        {
            colonnes.Columns(2);
            colonnes.Spacing(EcartColonnes);
            // A single table flows across both columns in list order, filling the left column
            // first.
            colonnes.Content().Element(c => ColonneTable(c, engages, mise));
        });
    }

    private static void ColonneTable(IContainer container, IReadOnlyList<EngageLigne> engages, MiseEnPage mise)
    {
        // Quadrillage des cellules : lignes verticales seules, clair et
        // discret.
        container.Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                // Column definitions and the cells added per entrant must follow the same order
                // and conditions. Otherwise cells shift into the wrong columns.
                if (mise.AvecHeure)
                {
                    c.ConstantColumn(LargeurHeure);
                }

                c.ConstantColumn(LargeurDossard);
                c.ConstantColumn(mise.Nom);
                c.ConstantColumn(mise.Club);
                if (mise.AvecCategorie)
                {
                    c.ConstantColumn(LargeurCat);
                }
            });

            foreach (EngageLigne en in engages)
            {
                if (mise.AvecHeure)
                {
                    // A null hour prints an empty cell, so the row keeps its column alignment.
                    string heure = en.Heure ?? string.Empty;
                    Cell(table).Text(heure).FontSize(Taille(heure, LargeurHeure)).SemiBold();
                }
                Cell(table).AlignRight().Text(en.Dossard.ToString(Fr));
                // Trim removes the space left when the first name is empty.
                string nom = $"{en.Nom} {en.Prenom}".Trim();
                // Sizing uses the trimmed full name with a 5% widening, covering the semibold
                // surname. One size is shared by both spans so the name stays on one baseline.
                float fNom = Taille(nom, mise.Nom, 1.05f);
                Cell(table).Text(t =>
                {
                    t.Span($"{en.Nom} ").FontSize(fNom).SemiBold();
                    t.Span(en.Prenom).FontSize(fNom);
                });
                string club = en.Club ?? string.Empty;
                Cell(table).Text(club).FontSize(Taille(club, mise.Club, securite: 1f));
                if (mise.AvecCategorie)
                {
                    string cat = CategorieSerie(en);
                    Cell(table).Text(cat).FontSize(Taille(cat, LargeurCat));
                }
            }
        });
    }

    // Cellule : filet vertical fin gris clair et marges internes serrées.
    private static IContainer Cell(TableDescriptor table) =>
        table.Cell().BorderVertical(0.5f).BorderColor(Colors.Grey.Lighten1).PaddingVertical(2).PaddingHorizontal(PaddingH);

    /// <summary>
    /// Taille de caractère qui fait tenir le texte dans la largeur utile de
    /// la colonne, bornée entre <see cref="MinFont"/> et <see cref="BaseFont"/>.
    /// </summary>
    /// <remarks>Avances approximatives en multiples de la taille de police ;
    /// <paramref name="securite"/> majore la largeur estimée du texte.</remarks>
    private static float Taille(string texte, float largeurColonne, float securite = 1f)
    {
        if (string.IsNullOrEmpty(texte))
        {
            return BaseFont;
        }

        // Usable width is the column minus both paddings, kept 3% under that as a margin. Example:
        // a 36 pt column gives (36 - 8) * 0.97 = 27.16 pt.
        float largeurUtile = (largeurColonne - 2 * PaddingH) * 0.97f;
        float largeurEmPleine = 0f;
        foreach (char c in texte)
        {
            largeurEmPleine += Avance(c);
        }

        largeurEmPleine *= securite;
        // Guards the division when securite is zero or negative. Non-empty text always sums to a
        // positive width, since every character class has a positive advance.
        if (largeurEmPleine <= 0f)
        {
            return BaseFont;
        }

        // Size is usable width divided by the text width in ems, clamped to 4.5–8 pt. Example:
        // "U17-A" sums 0.68+0.68+0.56+0.45+0.68 = 3.05 em, and 27.16 / 3.05 ≈ 8.9, which clamps to
        // 8 pt. Text too long even at 4.5 pt is printed at 4.5 pt and may wrap.
        return Math.Clamp(largeurUtile / largeurEmPleine, MinFont, BaseFont);
    }

    // Avances moyennes par classe de caractère, en fraction de la taille.
    private static float Avance(char c)
    {
        if (char.IsUpper(c))
        {
            return 0.68f;
        }

        if (char.IsDigit(c))
        {
            return 0.56f;
        }

        if (c == ' ')
        {
            return 0.28f;
        }

        return char.IsLower(c) ? 0.5f : 0.45f;
    }

    // ------------------------------------------------------------------ pied

    private static void PiedDePage(IContainer container, int total)
    {
        container.Row(row =>
        {
            // « page n / total » : QuestPDF reporte le total une fois le
            // document entier composé.
            row.RelativeItem().Text(text =>
            {
                text.Span("R-Cycling — page ").FontSize(8).FontColor(Colors.Grey.Medium);
                text.CurrentPageNumber().FontSize(8).FontColor(Colors.Grey.Medium);
                text.Span(" / ").FontSize(8).FontColor(Colors.Grey.Medium);
                text.TotalPages().FontSize(8).FontColor(Colors.Grey.Medium);
            });
            // The count covers every entrant in the list and is printed on every page.
            row.ConstantItem(140).AlignRight().Text($"{total} engagé(s)").FontSize(8).FontColor(Colors.Grey.Darken1);
        });
    }

    // ------------------------------------------------------------------ formats

    // Catégorie et série jointes par un tiret : on n'imprime que les valeurs
    // renseignées.
    private static string CategorieSerie(EngageLigne e)
    {
        // Blank category or series are skipped, so the dash never appears at either end. An
        // entrant with neither gives an empty string.
        IEnumerable<string> morceaux = new[] { e.Categorie, e.Serie }.Where(s => !string.IsNullOrWhiteSpace(s));
        return string.Join("-", morceaux);
    }

    private static string DateLongue(DateOnly date)
    {
        // « 12 Septembre 2026 » : les noms de mois sont en minuscules dans la
        // culture fr, on capitalise le mois.
        string[] parties = date.ToString("d MMMM yyyy", Fr).Split(' ');
        // Only the month token of a three-part "d MMMM yyyy" result is capitalised. Any other
        // split leaves the string unchanged.
        if (parties.Length == 3 && parties[1].Length > 0)
        {
            parties[1] = char.ToUpper(parties[1][0], Fr) + parties[1][1..];
        }

        return string.Join(' ', parties);
    }

    private sealed record MiseEnPage(bool AvecHeure, bool AvecCategorie)
    {
        /// <summary>
        /// Narrow name and club widths apply only when both optional columns are present. With hour
        /// + category, 36+22+90+80+36 = 264 pt; otherwise 22+104+96+36 = 258 pt or 36+22+104+96 =
        /// 258 pt.
        /// </summary>
        private bool Serree => AvecHeure && AvecCategorie;

        public float Nom => Serree ? LargeurNomSerre : LargeurNom;

        public float Club => Serree ? LargeurClubSerre : LargeurClub;
    }
}
