/*
 * Each report class is rendered to a PDF, and most are also checked for one PNG preview per page;
 * assertions then run on the words PdfPig extracts. The main ranking test goes through a temporary
 * migrated SQLite database and ClassementService, while the other tests assemble a
 * ClassementCourse in memory with Classement. Entete, Abrev and Coureurs are static and never
 * modified, so tests share them without interfering. Because Texte joins each page's words with
 * single spaces, a multi-word assertion matches the extracted word order, not the PDF layout.
 */
using System.Text;
using DrareTo.Application;
using DrareTo.Application.Classements;
using DrareTo.Application.Reporting;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;
using DrareTo.Infrastructure.Persistence;
using DrareTo.Reporting;
using DrareTo.Tests.Infrastructure;
using UglyToad.PdfPig;

namespace DrareTo.Tests.Reporting;

/// <summary>
/// Every printed document through its report class, with data shaped as its caller in DrareTo.App builds it.
/// The main ranking comes from ClassementService.CalculerAsync on a migrated database; the others are
/// built here with DrareTo.Application's own classes, in the steps CalculerAsync takes.
/// </summary>
public class RapportsTests
{
    /// <summary>
    /// The header every report receives; its race name is what the tests look for at the top of
    /// most documents.
    /// </summary>
    private static readonly EnTeteClassement Entete =
        new("Grand Prix de Vierzon", "Vierzon", new DateOnly(2026, 5, 1), "E100", "Route", "VC Vierzon");

    /// <summary>
    /// Maps full names to abbreviations (Senior to SEN, Open 2 to O2); the tests that pass it
    /// expect abbreviated columns such as "SEN O1" or "JUN - O2".
    /// </summary>
    private static readonly AbreviationsReference Abrev = AbreviationsReference.Construire(
        [new CategoriePossible { Nom = "Senior", Abrev1 = "SEN" }, new CategoriePossible { Nom = "Junior", Abrev1 = "JUN" }],
        [new SeriePossible { Nom = "Open 1", Abrev1 = "O1" }, new SeriePossible { Nom = "Open 2", Abrev1 = "O2" }]);

    /// <summary>
    /// Engagement id is id and dossard is 100 + id, so rider 1 wears 101. The UCI id appends id to
    /// a fixed prefix, so rider 1 gets "10012345671". A non-starter gets int.MaxValue instead of id
    /// in the second-to-last argument.
    /// </summary>
    private static CoureurArrivee C(int id, string nom, string club, string cat, string serie, int secondes,
        StatutCoureur statut = StatutCoureur.EnCourse)
        => new(id, 100 + id, nom, club, cat, serie, 10, TimeSpan.FromSeconds(secondes), statut,
            statut == StatutCoureur.NonPartant ? int.MaxValue : id, $"1001234567{id}");

    /// <summary>
    /// Finishers 1 to 4 have increasing times (3600 to 3750 s), so their rank follows their id, and
    /// DUPONT is 30 s behind MARTIN. Rider 5 abandoned and rider 6 did not start, giving the DNF
    /// and DNS rows outside the ranking.
    /// </summary>
    private static readonly CoureurArrivee[] Coureurs =
    [
        C(1, "MARTIN Paul", "VC Lyon", "Senior", "Open 1", 3600),
        C(2, "DUPONT Léa", "VC Lyon", "Junior", "Open 2", 3630),
        C(3, "BERNARD Hugo", "AC Vierzon", "Senior", "Open 2", 3700),
        C(4, "PETIT Jean", "AC Vierzon", "Junior", "Open 1", 3750),
        C(5, "ROUX Marc", "VC Lyon", "Senior", "Open 1", 0, StatutCoureur.Abandon),
        C(6, "NOEL Tom", "AC Vierzon", "Junior", "Open 2", 0, StatutCoureur.NonPartant),
    ];

    /// <summary>The ranking as ClassementService.CalculerAsync assembles it (teams of two, by points).</summary>
    private static ClassementCourse Classement(IReadOnlyList<CoureurArrivee> coureurs)
    {
        // Scratch order comes from arrival, and the category, series and team rankings are all
        // derived from this one list.
        var scratch = MoteurClassement.ClasserSelonArrivee(coureurs);
        // Riders whose status is not classable are ordered by status order, then by dossard; here
        // that is ROUX (Abandon, 105) and NOEL (NonPartant, 106).
        var hors = coureurs.Where(c => !MoteurClassement.EstClassable(c.Statut))
            .OrderBy(c => MoteurClassement.OrdreStatut(c.Statut)).ThenBy(c => c.Dossard).ToList();
        // Teams of two by points, matching the course that ClassementCalculeAsync stores with
        // ClassementEquipeNbCoureurs = 2.
        return new ClassementCourse(TypeCourse.Route, scratch, MoteurClassement.RegrouperParCategorie(scratch),
            MoteurClassement.RegrouperParSerie(scratch), MoteurClassement.ClasserEquipe(scratch, ModeEquipe.Points, 2), hors);
    }

    /// <summary>
    /// The ranking as the program computes it: the riders above entered, results typed at the finish
    /// (ranked, or their status alone), non-starters left unranked, then ClassementService.CalculerAsync.
    /// </summary>
    private static async Task<ClassementCourse> ClassementCalculeAsync(BaseTemporaire b)
    {
        // All repositories open their contexts from the same factory, so they read and write the
        // same temporary file.
        var courses = new EfCourseRepository(b.Factory);
        var engagements = new EfEngagementRepository(b.Factory);
        var resultats = new EfResultatEtapeRepository(b.Factory);
        // The returned course carries the database Id that every engagement and result below
        // refers to.
        var course = await courses.AddAsync(new Course
            { Nom = Entete.NomCourse, Date = Entete.Date, ClassementEquipe = true, ClassementEquipeNbCoureurs = 2 });
        foreach (var c in Coureurs)
        {
            // "MARTIN Paul" splits into Nom "MARTIN" and Prenom "Paul"; every fixture name holds
            // exactly one space.
            var nom = c.Nom.Split(' ');
            // The licence number is the dossard as text, and each rider is stored with a new Club
            // object built from the club name.
            var licencie = await new EfLicencieRepository(b.Factory).AddAsync(new Licencie
                { NumeroLicence = $"{c.Dossard}", Nom = nom[0], Prenom = nom[1], UciId = c.UciId, Club = new Club { Nom = c.Club } });
            // Only a non-starter keeps its status at entry; every other rider starts EnCourse, and
            // its outcome comes from the result typed below.
            var e = await engagements.AddAsync(new Engagement { CourseId = course.Id, LicencieId = licencie.Id, Dossard = c.Dossard,
                Categorie = c.Categorie, Serie = c.Serie, Statut = c.Statut == StatutCoureur.NonPartant ? c.Statut : StatutCoureur.EnCourse });
            // Classable riders get status Classe with their time and arrival order. The abandoned
            // rider gets its status alone, with null time and order.
            var classe = MoteurClassement.EstClassable(c.Statut);
            // Non-starters get no result row at all, as if nothing was typed for them at the
            // finish.
            if (c.Statut != StatutCoureur.NonPartant)
                await resultats.UpsertAsync(course.Id, e.Id, classe ? StatutCoureur.Classe : c.Statut,
                    classe ? c.Temps : null, classe ? c.OrdreArrivee : null, 0);
        }

        // No passage is stored in this database, so the ranking is computed from the engagements
        // and typed results alone.
        return await new ClassementService(courses, engagements, new EfPassageRepository(b.Factory), resultats).CalculerAsync(course.Id);
    }

    /// <summary>Checks the PDF and its preview (one PNG per page) and gives the words of each page.</summary>
    private static List<string> Pages(DocumentApercu doc)
    {
        // The PDF must have exactly as many pages as the preview has PNG images.
        var pages = Texte(doc.Pdf);
        Assert.Equal(pages.Count, doc.PagesPng.Count);
        // Each preview must begin with the PNG signature bytes 0x89 'P' 'N' 'G'.
        Assert.All(doc.PagesPng, png => Assert.Equal([0x89, (byte)'P', (byte)'N', (byte)'G'], png.Take(4)));
        return pages;
    }

    private static List<string> Texte(byte[] pdf)
    {
        // The "%PDF" header is checked before PdfPig parses the bytes.
        Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
        using var document = PdfDocument.Open(pdf);
        return document.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))).ToList();
    }

    private static int Images(DocumentApercu doc)
    {
        using var document = PdfDocument.Open(doc.Pdf);
        // Counts images on all pages together; the logo tests expect exactly one.
        return document.GetPages().Sum(p => p.GetImages().Count());
    }

    [Fact]
    public async Task Classement_officiel_toutes_sections_libelles_longs()
    {
        // The temporary folder and database are deleted when b is disposed at the end of the test.
        await using var b = await BaseTemporaire.CreerAsync();
        var texte = string.Join(" ", Pages(new ClassementReport().Generer(Entete, await ClassementCalculeAsync(b))));

        // With default arguments every section is printed. The footer is checked only up to "page
        // 1 /", leaving the total page count open.
        foreach (var attendu in new[] { "Grand Prix de Vierzon", "Classement officiel", "Classement scratch", "MARTIN Paul",
                     "Catégorie — Senior", "Série — Open 2", "Classement par équipe", "DNF", "DNS", "NOEL Tom", "R-Cycling — page 1 /" })
            Assert.Contains(attendu, texte);
        // MARTIN's 3600 s against DUPONT's 3630 s gives a 30 s gap, printed as "+00:30.0".
        Assert.Contains("+00:30.0", texte);
        // Without an abbreviations argument, the category column keeps full names, so the
        // abbreviation SEN never appears as a word.
        Assert.DoesNotContain(" SEN ", texte);
    }

    [Fact]
    public void Classement_sections_choisies_imbriquees_et_abregees()
    {
        var classement = Classement(Coureurs);

        // Only the scratch section is requested, and it fits on a single page.
        var scratchSeul = Assert.Single(Pages(new ClassementReport().Generer(Entete, classement,
            sections: SectionsClassement.Scratch, abreviations: Abrev)));
        Assert.Contains("Classement scratch", scratchSeul);
        // A row reads UCI id, name, club, then category and series abbreviated through Abrev.
        Assert.Contains("10012345671 MARTIN Paul VC Lyon SEN O1", scratchSeul);
        Assert.DoesNotContain("Catégorie —", scratchSeul);
        // ROUX is absent because the out-of-ranking section was not requested.
        Assert.DoesNotContain("ROUX Marc", scratchSeul);
        Assert.DoesNotContain("Classement par équipe", scratchSeul);

        var imbrique = Assert.Single(Pages(new ClassementReport().Generer(Entete, classement,
            sections: SectionsClassement.Categories | SectionsClassement.Series | SectionsClassement.HorsClassement,
            serieAvantCategorie: true, imbrique: true)));
        Assert.DoesNotContain("Classement scratch", imbrique);
        // With serieAvantCategorie, the series heading Open 1 must come before the category
        // heading Junior.
        Assert.True(imbrique.IndexOf("Série — Open 1", StringComparison.Ordinal) < imbrique.IndexOf("Catégorie — Junior", StringComparison.Ordinal));
        Assert.Contains("ROUX Marc", imbrique);
    }

    [Fact]
    public void Classement_sur_plusieurs_pages_repete_son_entete_de_tableau()
    {
        // 120 riders one second apart give enough rows to spread the table over more than one
        // page.
        var nombreux = Enumerable.Range(1, 120)
            .Select(i => C(i, $"COUREUR{i:000} Prénom", "VC Lyon", "Senior", "Open 1", 3600 + i)).ToList();

        var pages = Pages(new ClassementReport().Generer(Entete, Classement(nombreux), sections: SectionsClassement.Scratch));

        Assert.True(pages.Count > 1);
        // The table header must be repeated on every page, not only the first.
        Assert.All(pages, p => Assert.Contains("Rg Doss. UCI Id Coureur Club Cat. Sér. Temps Écart", p));
        Assert.Contains("COUREUR120", pages[^1]);
        // The last page's footer shows the total, for example "page 3 / 3" if there are three
        // pages.
        Assert.Contains($"R-Cycling — page {pages.Count} / {pages.Count}", pages[^1]);
    }

    [Fact]
    public void Classements_scratch_presse_equipe_passages_prix()
    {
        var classement = Classement(Coureurs);
        // Keyed by engagement id, the same key the scratch report uses for its category–series
        // column; Junior and Open 2 become "JUN - O2".
        var catSer = Coureurs.ToDictionary(c => c.EngagementId, c => Abrev.CategorieEtSerie(c.Categorie, c.Serie));

        var scratch = string.Join(" ", Pages(new ClassementScratchReport().Generer(Entete, classement.Scratch, 40.0,
            classement.HorsClassement, catSer, afficherTours: false, officieux: true)));
        Assert.Contains("CLASSEMENT DE LA COURSE", scratch);
        Assert.Contains("DUPONT Léa", scratch);
        Assert.Contains("JUN - O2", scratch);
        Assert.Contains("ROUX Marc", scratch);

        var presse = string.Join(" ", Pages(new ClassementPresseReport().Generer(Entete, classement.Scratch, catSer)));
        Assert.Contains("CLASSEMENT SCRATCH", presse);
        Assert.Contains("PETIT Jean", presse);

        var equipe = string.Join(" ", Pages(new ClassementEquipeReport().Generer(Entete, classement.Equipes, auxPoints: true)));
        Assert.Contains("CLASSEMENT PAR EQUIPE", equipe);
        Assert.Contains("AC Vierzon", equipe);

        // Two synthetic laps per rider: lap 1 at 1800 s for everyone, lap 2 at the finish time.
        // MARTIN's 3600 s thus gives a 1800 s second lap.
        var passages = classement.Scratch.Select(l => new LignePassages(l.Coureur.Dossard,
            [new TourPassage(1, TimeSpan.FromSeconds(1800), TimeSpan.FromSeconds(1800)),
             new TourPassage(2, l.Coureur.Temps, l.Coureur.Temps - TimeSpan.FromSeconds(1800))])).ToList();
        var tours = string.Join(" ", Pages(new PassagesTourReport().Generer(Entete, passages, 2)));
        Assert.Contains("PASSAGES TOUR PAR TOUR", tours);
        // 104 is PETIT Jean's dossard, so his row must appear in the lap table.
        Assert.Contains("104", tours);

        // The first two ranks get 50 / rank, that is 50 and 25. A third line with no dossard and
        // empty text carries 10, so a prize with no rider is also rendered.
        var prix = classement.Scratch.Take(2).Select(l => new LignePrix(l.Rang, l.Coureur.Dossard, l.Coureur.Nom, l.Coureur.Club,
            l.Coureur.UciId ?? string.Empty, 50m / l.Rang)).Append(new LignePrix(3, null, "", "", "", 10m)).ToList();
        var texte = string.Join(" ", Pages(new PrixFfcReport().Generer(Entete, prix)));
        Assert.Contains("PRIX FEDERATION", texte);
        Assert.Contains("MARTIN Paul", texte);
        Assert.Contains("R-Cycling — page 1 / 1", texte);
    }

    [Fact]
    public void Ecarts_d_une_heure_totaux_d_un_jour_et_presse_de_130_classes()
    {
        // Times start at six hours. The last rider is 25325 − 21600 = 3725 s behind, printed as
        // "+1:02:05.0".
        var longs = new[] { 21600, 21700, 22000, 25325 }.Select((s, i) => C(i + 1, $"COUREUR{i} Prénom", "VC Lyon", "Senior", "Open 1", s)).ToList();
        var scratch = MoteurClassement.ClasserSelonArrivee(longs);
        // A team of four in time mode adds all four times: 90625 s, which is 25 h 10 min 25 s.
        var equipes = MoteurClassement.ClasserEquipe(scratch, ModeEquipe.Temps, 4);

        Assert.Contains("+1:02:05.0", Assert.Single(Pages(new ClassementReport().Generer(Entete,
            new ClassementCourse(TypeCourse.Route, scratch, [], [], equipes, []), sections: SectionsClassement.Scratch))));
        // The team total stays "25:10:25" rather than wrapping at 24 hours.
        Assert.Contains("25:10:25", Assert.Single(Pages(new ClassementEquipeReport().Generer(Entete, equipes, auxPoints: false))));

        // 130 press rows must take two pages, with at least the first 110 on page one.
        var nombreux = Classement(Enumerable.Range(1, 130)
            .Select(i => C(i, $"COUREUR{i:000} Prénom", "VC Lyon", "Senior", "Open 1", 3600 + i)).ToList()).Scratch;
        var presse = Pages(new ClassementPresseReport().Generer(Entete, nombreux, new Dictionary<int, string>()));
        Assert.Equal(2, presse.Count);
        Assert.Contains("COUREUR110", presse[0]);
    }

    [Fact]
    public void Classement_contre_la_montre_par_sections_et_officieux()
    {
        // Rider 101 covers 20 km in 1200 s, which is 60 km/h, printed "60.00". Rider 102 has no
        // UCI id and no speed, and finishes 60 s later.
        var coureurs = new List<CoureurClm>
        {
            new(101, "MARTIN Paul", "VC Lyon", "10012345671", "SEN", "O1", [TimeSpan.FromSeconds(600)], TimeSpan.FromSeconds(1200), VitesseMoyenne.KmH(20, TimeSpan.FromSeconds(1200))),
            new(102, "DUPONT Léa", "VC Lyon", null, "JUN", "O2", [TimeSpan.FromSeconds(590)], TimeSpan.FromSeconds(1260), null),
        };
        // The abandoned ROUX is copied with abbreviated category and series to stand outside the
        // ranking in the SEN section, where he prints as DNF.
        var hors = new List<CoureurArrivee> { Coureurs[4] with { Categorie = "SEN", Serie = "O1" } };
        IReadOnlyList<SectionClassementClm> sections =
        [
            new("SEN", ClassementClm.Classer([coureurs[0]]), hors),
            new("JUN", ClassementClm.Classer([coureurs[1]]), []),
        ];

        var parSections = new ClassementClmReport().Generer(Entete, sections, ["Inter 1"], officieux: true);
        var texte = string.Join(" ", Pages(parSections));
        foreach (var attendu in new[] { "Classement — contre-la-montre", "Inter 1", "MARTIN Paul", "DUPONT Léa", "ROUX Marc", "DNF", "60.00", "R-Cycling — page 1 / 1" })
            Assert.Contains(attendu, texte);
        // Sections are printed in the order given, so SEN precedes JUN.
        Assert.True(texte.IndexOf("SEN", StringComparison.Ordinal) < texte.IndexOf("JUN", StringComparison.Ordinal));

        var scratch = string.Join(" ", Pages(new ClassementClmReport().Generer(Entete, ClassementClm.Classer(coureurs), ["Inter 1"])));
        // The 1260 − 1200 = 60 s gap prints with milliseconds, as "+01:00.000".
        Assert.Contains("+01:00.000", scratch);
        // The race's banner, passed as the logo, is drawn in the header.
        Assert.Equal(1, Images(new ClassementClmReport().Generer(Entete, ClassementClm.Classer(coureurs), ["Inter 1"], logo: parSections.PagesPng[0])));
    }

    [Fact]
    public void Classement_officieux_cyclo_cross()
    {
        // Scratch lines become unofficial lines, with time as hh:mm:ss, gap as mm:ss and empty
        // strings for the unused columns.
        var lignes = Classement(Coureurs).Scratch.Select(l => new LigneOfficieuse(l.Rang, l.Coureur.Dossard, string.Empty,
            l.Coureur.Nom, l.Coureur.Club, l.Coureur.Categorie, string.Empty, l.Coureur.Tours,
            l.Coureur.Temps.ToString(@"hh\:mm\:ss"), l.Ecart.ToString(@"mm\:ss"))).ToList();

        var texte = Assert.Single(Pages(new ClassementOfficieuxReport().Generer(Entete, lignes, "Mode manuel — classement provisoire")));
        Assert.Contains("CLASSEMENT OFFICIEUX", texte);
        Assert.Contains("Mode manuel — classement provisoire", texte);
        Assert.Contains("BERNARD Hugo", texte);

        // A null subtitle must leave no subtitle text on the page.
        var sansSousTitre = Assert.Single(Pages(new ClassementOfficieuxReport().Generer(Entete, lignes, null)));
        Assert.DoesNotContain("provisoire", sansSousTitre);
    }

    [Fact]
    public void Listes_des_engages_et_etiquettes()
    {
        // The null-forgiving operator holds because every fixture category and series has an entry
        // in Abrev.
        var lignes = Coureurs.Select(c => new EngageLigne(c.Dossard, c.Nom.Split(' ')[0], c.Nom.Split(' ')[1], c.Club,
            Abrev.Categorie(c.Categorie)!, Abrev.Serie(c.Serie)!)).ToList();

        var liste = Assert.Single(Pages(new ListeEngagesReport().Generer(Entete, lignes, null, "LISTE DES ENGAGES")));
        Assert.Contains("LISTE DES ENGAGES", liste);
        Assert.Contains("PETIT", liste);
        Assert.Contains("JUN", liste);

        // Row i gets start time "14:0i:00", so the fourth row shows "14:03:00"; the title passed
        // in is printed as given.
        var heures = Assert.Single(Pages(new ListeEngagesReport().Generer(Entete,
            lignes.Select((l, i) => l with { Heure = $"14:0{i}:00" }).ToList(), null, "HEURES DE DÉPART")));
        Assert.Contains("HEURES DE DÉPART", heures);
        Assert.Contains("14:03:00", heures);

        // Dossard 101 gets a null transponder and must print "PAS DE TRANSPONDEUR"; the others get
        // "KX-" plus the dossard, such as KX-102.
        var etiquettes = Coureurs.Select(c => new EtiquetteTranspondeur(c.Dossard, c.Nom, "", c.Club, c.Dossard == 101 ? null! : $"KX-{c.Dossard}")).ToList();
        var texte = string.Join(" ", Pages(new EtiquettesTranspondeursReport().Generer("Grand Prix de Vierzon", etiquettes)));
        Assert.Contains("Transp. N° : KX-102", texte);
        Assert.Contains("PAS DE TRANSPONDEUR", texte);
        Assert.Contains("MARTIN Paul", texte);
    }

    [Fact]
    public void Emargement_rempli_et_vierge()
    {
        // Licence is "45" plus the dossard; the final flag is true for even dossards 102, 104 and
        // 106.
        var lignes = Coureurs.Select(c => new EmargementLigne(c.Dossard, c.Nom.Split(' ')[0], c.Nom.Split(' ')[1], c.Club,
            c.UciId!, $"45{c.Dossard}", c.Categorie, c.Serie, c.Dossard % 2 == 0)).ToList();
        string[] categories = ["Senior", "Junior"], series = ["Open 1", "Open 2"];

        var rempli = Assert.Single(Pages(new EmargementReport().Generer(Entete, lignes, categories, series, vierge: false, hauteurLigneMm: 12)));
        Assert.Contains("FEUILLE D'EMARGEMENT", rempli);
        Assert.Contains("DUPONT Léa", rempli);
        Assert.Contains("Catégories présentes : Senior, Junior", rempli);

        // The blank sheet keeps the column headers but prints no rider from the lines passed in.
        var vierge = Assert.Single(Pages(new EmargementReport().Generer(Entete, lignes, categories, series, vierge: true)));
        Assert.Contains("FEUILLE D'EMARGEMENT", vierge);
        Assert.Contains("Dossard Nom Prénom Club", vierge);
        Assert.DoesNotContain("DUPONT", vierge);
    }

    [Fact]
    public void Dossiers_officiel_et_securite()
    {
        var officiels = new List<OfficielLigne> { new("Président du jury", "LEBLANC Anne", "AURA", "National") };
        var data = new DossierOfficielData(officiels, ["Senior", "Junior"], ["Open 1", "Open 2"], ControleMedical: true, "AURA",
            [new FaitDossier(true, "10012345673", "BERNARD Hugo", "Changement de vélo hors zone")]);

        // The official's file is built on the in-memory ranking, not on a database.
        var officiel = string.Join(" ", Pages(new DossierOfficielReport().Generer(Entete, data, Classement(Coureurs))));
        foreach (var attendu in new[] { "ETAT DE RESULTAT ROUTE", "LEBLANC Anne", "Senior - Junior", "Changement de vélo hors zone", "Imprimé par R-Cycling" })
            Assert.Contains(attendu, officiel);

        var securite = string.Join(" ", Pages(new DossierSecuriteReport().Generer(Entete, new DossierSecuriteData(72.5, 7.25, 10, officiels))));
        Assert.Contains("Dossier sécurité — fiche sécurité route", securite);
        Assert.Contains("LEBLANC Anne", securite);
        Assert.Contains("R-Cycling — page 1 / 1", securite);
    }

    [Fact]
    public void Droits_bordereau_et_engagement()
    {
        var engages = new List<Engagement>
        {
            new() { Categorie = "U17", Serie = "Open 1", Montant = 8m, Internet = true },
            new() { Categorie = "Senior", Serie = "Open 2", Montant = 12m, Internet = true },
            new() { Categorie = "U11", Serie = "Ecole", Montant = 0m },
        };
        // Fees are split by RepartitionDroits.Calculer, then converted into report data, as two
        // separate steps.
        var bordereau = string.Join(" ", Pages(new DroitsBordereauReport().Generer(Entete,
            DroitsBordereauData.Depuis(RepartitionDroits.Calculer(engages, TypeCourse.Route)))));
        Assert.Contains("Grand Prix de Vierzon", bordereau);
        Assert.Contains("Bilan de reversement", bordereau);
        Assert.Contains("Imprimé par R-Cycling", bordereau);

        // One fee line per engagement, each with its category and amount.
        var droits = string.Join(" ", Pages(new DroitsEngagementReport().Generer(Entete,
            engages.Select(e => new DroitEngagementLigne(e.Categorie!, e.Montant)).ToList())));
        Assert.Contains("Droits d'engagement — fiche de reversement", droits);
        Assert.Contains("U17", droits);
    }

    [Fact]
    public void Communique_et_grille_cx()
    {
        // Only the PDF is checked here, through Texte without the PNG check, and it must be a
        // single page.
        var communique = Assert.Single(Texte(new CommuniqueReport().Generer(Entete, "Course disputée sous la pluie.", "Chute au km 12.")));
        Assert.Contains("Communiqué des commissaires", communique);
        Assert.Contains("Chute au km 12.", communique);
        Assert.Contains("Le président du jury", communique);

        // Row number is i / 4 + 1, so riders 1 to 4 stand on row 1 and riders 5 and 6 on row 2.
        var places = Coureurs.Select((c, i) => new PlaceGrilleCx(i + 1, i / 4 + 1, c.Dossard, c.Nom, c.Club, "Ranking")).ToList();
        var grille = string.Join(" ", Pages(new GrilleCxReport().Generer(Entete, "Seniors", places, 8)));
        Assert.Contains("Grille de départ — Seniors", grille);
        Assert.Contains("NOEL Tom", grille);
        // With a null category the title falls back to "Grille de départ" alone.
        var sansCategorie = new GrilleCxReport().Generer(Entete, null, places, 8);
        Assert.Contains("Grille de départ", string.Join(" ", Pages(sansCategorie)));
        // The first PNG page of another grid is reused as the logo and must appear as exactly one
        // image.
        Assert.Equal(1, Images(new GrilleCxReport().Generer(Entete, "Seniors", places, 8, sansCategorie.PagesPng[0])));
    }

    [Fact]
    public void Manuel_une_fiche_par_ecran_depuis_le_markdown_embarque()
    {
        // The version string passed in appears on the cover. Page 0 is the cover, page 1 the table
        // of contents, and later pages hold one sheet per ribbon tab.
        var pages = Pages(new ManuelUtilisateurReport().Generer("9.9.9"));

        Assert.Contains("Manuel utilisateur", pages[0]);
        Assert.Contains("Version 9.9.9", pages[0]);
        Assert.Contains("Sommaire", pages[1]);
        foreach (var onglet in new[] { "Accueil", "Engagements", "Départ", "Arrivée", "Impressions", "Divers" })
            Assert.Contains(pages.Skip(2), p => p.Contains($"Ruban › {onglet}") && p.Contains("R-Cycling — manuel utilisateur"));
        Assert.Contains("Fiche de l'épreuve", pages[1]);
        Assert.Contains("Aperçu des documents", pages[1]);
        Assert.Contains(pages, p => p.Contains("Accueil › Course › Ouvrir course") && p.Contains("Dupliquer"));
    }

    [Fact]
    public void Export_cicle_csv()
    {
        var classement = Classement(Coureurs);
        var octets = new CicleExport().Generer(Entete, classement);

        // The export starts with the UTF-8 byte order mark.
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, octets.Take(3));
        // The mark is skipped before decoding, and a trailing carriage return is trimmed so CRLF
        // and LF endings both split cleanly.
        var lignes = Encoding.UTF8.GetString(octets, 3, octets.Length - 3).Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(l => l.TrimEnd('\r')).ToList();
        Assert.Equal("Course;Grand Prix de Vierzon", lignes[0]);
        var entete = lignes.IndexOf("Rang;Dossard;Coureur;Club;Categorie;Temps");
        // Every line after the column header is one scratch row, four here, since the abandoned
        // and non-starting riders are not exported as rows.
        Assert.Equal(classement.Scratch.Count, lignes.Count - entete - 1);
        // The second data row is DUPONT, rank 2, dossard 102, with the full category name; 3630 s
        // prints as 01:00:30.0.
        Assert.Equal("2;102;DUPONT Léa;VC Lyon;Junior;01:00:30.0", lignes[entete + 2]);
    }
}
