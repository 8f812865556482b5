/*
 * Checks the import of an old database through the external extraction runner. Each test writes
 * old tables as JSON .fic files into a folder. The analysis turns them into a per-race preview,
 * and the import then writes the chosen races into a fresh SQLite base, which is read back through
 * the EF repositories. The first test seeds a known licensee and two stored races, so the import
 * has to reuse that licensee and stop at the free version's race limit. The second test checks the
 * messages for a missing folder, a folder without .fic files and an unreadable table.
 */
using System.Text.Json;
using DrareTo.Application.Imports;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;
using DrareTo.Infrastructure.Import;
using DrareTo.Infrastructure.Licensing;
using DrareTo.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace DrareTo.Tests.Infrastructure;

/// <summary>Import d'une ancienne base au travers de l'outil d'extraction (stand-in <c>stubs/ExportHF</c>).</summary>
public class AncienneVersionImportTests
{
    /// <summary>
    /// Shared by both tests; the executable is looked up next to the test assembly, with the .exe
    /// suffix only on Windows.
    /// </summary>
    private static readonly ExportHfRunner Runner = new()
    {
        CheminConfigure = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "ExportHF.exe" : "ExportHF"),
    };

    /// <summary>
    /// Writes one old table as a .fic file named after it, holding the JSON array of the given
    /// rows; each anonymous object gives the column names and values of one row.
    /// </summary>
    private static void Table(string dossier, string nom, params object[] lignes)
        => File.WriteAllText(Path.Combine(dossier, nom + ".fic"), JsonSerializer.Serialize(lignes));

    /// <summary>Trois courses : route hors AURA (12 engagés), cyclo-cross AURA, nocturne hors AURA.</summary>
    private static string AncienneBase(string racine)
    {
        // The old base goes into a subfolder of the temporary base's folder, so the recursive
        // delete in BaseTemporaire.DisposeAsync removes it as well.
        string d = Directory.CreateDirectory(Path.Combine(racine, "ancienne")).FullName;
        // Only race 1 carries type, place, lap count, organiser club and officials; races 2 and 3
        // have just a name, a yyyyMMdd date text and an event code, so the import must fill the
        // rest itself.
        Table(d, "Courses",
            new { IDCourses = 1, nom_de_la_course = "GP de Test", date_course = "20250601", code_epreuve_FFC = "C0512",
                  TypeDeCourse = "3", LieuDeLaCourse = "Lyon", nombre_de_tours = "10", Club_organisateur = 5,
                  presid_nom_prenom = "DUPONT Jean", presid_cr = "ARA", chrono1_nom_prenom = "MARTIN Luc" },
            new { IDCourses = 2, nom_de_la_course = "Cyclo-cross B", date_course = "20251102", code_epreuve_FFC = "C4100123" },
            new { IDCourses = 3, nom_de_la_course = "Nocturne C", date_course = "20250710", code_epreuve_FFC = "C0799" });
        Table(d, "Club_organisateurs", new { IDClub_organisateurs = 5, nom_du_club = "VC Organisateur" });
        Table(d, "Catégorie_possible", new { IDCatégorie_possible = 1, nom_catégorie_possible = "Seniors" });
        Table(d, "Série_possible", new { IDSérie_possible = 1, nom_série_possible = "1ère" });
        // Links race 1 to category id 1 and series id 1 from the two lookup tables above; the
        // distance is text with a decimal comma and is expected back as 80.5 km.
        Table(d, "Categories_dans_une_course", new { course_liée = 1, catégorie_liée = 1, distance_catégorie = "80,5" });
        Table(d, "Séries_dans_une_course", new { course_liée = 1, série_liée = 1, Décalage_départ = 60 });
        // Twelve entries for race 1 with bibs 1 to 12 and licences built as "1234" plus the index
        // on four digits, so entry 1 gets 12340001, the licence of the licensee stored before the
        // import; race 2 gets two entries that both use old bib 7, one under that same licence
        // with transponder 555, one with an empty FFC licence and only a UCI id.
        var engagements = Enumerable.Range(1, 12).Select(i => (object)new
        {
            IDEngagement = i, course_liée = 1, dossard = i, num_licence_ffc = $"1234{i:D4}", nom_licencié = $"COUREUR{i}",
            prénom_licencié = "Paul", club_licencié = "AC Test", catégorie_licencié = 1, série_licencié = 1, Partant = true,
        }).Concat(
        [
            new { IDEngagement = 101, course_liée = 2, dossard = 7, num_licence_ffc = "12340001", Partant = true, NumTranspondeur = 555 },
            new { IDEngagement = 102, course_liée = 2, dossard = 7, num_licence_ffc = "", num_licence_uci_id = "10099", nom_licencié = "SANS", prénom_licencié = "Licence", Partant = true },
        ]).ToArray();
        Table(d, "Engagement", engagements);
        // Stage results point to entries through engagement_lié: entry 2 is placed first with time
        // 360000, expected back as one hour, so old times count hundredths of a second (360000 /
        // 100 = 3600 s); entry 1 has place 0 and abandon set and is expected back as an abandon.
        Table(d, "Résultats_étape",
            new { engagement_lié = 2, course_liée = 1, place_étape = 1, temps_etape = 360000, Nb_ToursDeCourse = 10 },
            new { engagement_lié = 1, course_liée = 1, place_étape = 0, abandon = "1" });
        // Entry 101 fills Temps_total_réel and entry 102 only temps_total; the test expects each
        // to be read, 300000 giving 50 minutes and 310000 giving 3100 seconds.
        Table(d, "Résultat_cyclocross",
            new { engagement_lié = 101, course_liée = 2, place_course = 1, Temps_total_réel = 300000, nombre_de_tours = 2 },
            new { engagement_lié = 102, course_liée = 2, place_course = 2, temps_total = 310000, nombre_de_tours = 2 });
        // Two lap times for entry 101 and one for entry 102: these are the three passages the
        // preview counts for the cyclo-cross.
        Table(d, "Temps_par_tours_cyclocross",
            new { engagement_lié = 101, course_liée = 2, temps_de_passage = 150000, Tour_numéro = 1 },
            new { engagement_lié = 101, course_liée = 2, temps_de_passage = 300000, Tour_numéro = 2 },
            new { engagement_lié = 102, course_liée = 2, temps_de_passage = 155000, Tour_numéro = 1 });
        // The communiqué is stored as RTF; the test expects plain text back, with the escaped
        // accents restored and the paragraph break turned into Environment.NewLine.
        Table(d, "Communiqué_des_commissaires",
            new { course_liée = 2, comuniqué_texte = @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0 Course r\'e9guli\'e8re\par Aucun incident}" });
        // A crash fact naming bib 3 of race 1; the import is expected to write it into
        // FaitsDeCourse with the name of the rider holding that bib.
        Table(d, "penalite_chute", new { course_liée = 1, fait = "Chute au km 12", Coureur_Autre = 1, DossardCoureur = 3 });
        // Transponder 555 has a quick number and 556 has none, which must come back as null.
        Table(d, "Transpondeurs", new { NuméroTranspondeur = 555, NuméroRapide = 7 }, new { NuméroTranspondeur = 556 });
        // The federation price is expected under GrilleId 70, the old grid id, with its text
        // "30,00" read as 30.
        Table(d, "Grille_de_prix", new { IDGrille_de_prix = 70, Nom_de_la_grille = "Grille 3e cat", nombre_de_prix = 2 });
        Table(d, "Prix_fédération", new { IDPrix_fédération = 700, Grille_de_prix = 70, place = 1, prix = "30,00" });
        return d;
    }

    [Fact]
    public async Task Une_ancienne_base_est_analysee_puis_importee_dans_les_limites_de_la_version_libre()
    {
        // A fresh migrated base for this test, deleted with its folder when the using scope ends.
        await using var b = await BaseTemporaire.CreerAsync();
        var courses = new EfCourseRepository(b.Factory);
        // Same licence number as old entries 1 and 101; both are expected to reuse this licensee
        // rather than create a new one.
        var existant = await new EfLicencieRepository(b.Factory).AddAsync(
            new Licencie { NumeroLicence = "12340001", Nom = "CONNU", Prenom = "Déjà" });
        // Two races outside AURA already stored: the free version has room for one more.
        await courses.AddAsync(new Course { Nom = "Ancienne 1", CodeEpreuve = "C0100", Date = new(2025, 3, 1) });
        // Same name and date as old race 1 but no event code: the preview flags that race as
        // DejaPresente, and the later lookups by code C0512 select the imported row instead of
        // this one.
        await courses.AddAsync(new Course { Nom = "GP de Test", Date = new(2025, 6, 1) });
        // The license path points to a file that is never created; the free-version limits checked
        // below are expected without it.
        var import = new EfAncienneVersionImport(b.Factory, Runner,
            new FileLicenseService(path: Path.Combine(b.Dossier, "absente.lic")));

        var apercu = await import.AnalyserAsync(AncienneBase(b.Dossier));
        // Races come out newest date first: the cyclo-cross, then the nocturne, then the GP.
        Assert.Equal(["Cyclo-cross B", "Nocturne C", "GP de Test"], apercu.Courses.Select(c => c.Nom));
        var gp = apercu.Courses[2];
        // The GP counts its twelve old entries and two stage results, has no lap times, and is
        // flagged as already stored.
        Assert.Equal((12, 2, 0, true), (gp.NbEngagements, gp.NbResultats, gp.NbPassages, gp.DejaPresente));
        Assert.Equal((2, 2, 3), (apercu.Courses[0].NbEngagements, apercu.Courses[0].NbResultats, apercu.Courses[0].NbPassages));
        Assert.Equal((2, 1), (apercu.NbTranspondeurs, apercu.NbGrillesDePrix));

        // All three races are requested; the counts below show what the limits let through: 2
        // races because the nocturne is refused, 12 entries as 10 for the GP plus 2 for the
        // cyclo-cross, and 10 new licensees as 9 GP riders (bib 1 reuses the stored one) plus the
        // cyclo-cross rider who has only a UCI id.
        var res = await import.ImporterAsync(apercu, [1, 2, 3], new AncienneImportOptions());
        import.Nettoyer(apercu);
        // Nettoyer deletes the extraction folder named in the preview.
        Assert.False(Directory.Exists(apercu.Extraction));
        Assert.Equal((2, 12, 10, 4, 3, 2, 1),
            (res.Courses, res.Engagements, res.Licencies, res.Resultats, res.Passages, res.Transpondeurs, res.GrillesDePrix));
        // The GP keeps only 10 of its 12 entries, and the warning gives both numbers.
        Assert.Contains(res.Avertissements, a => a.Contains("12 engagés") && a.Contains("10 importés"));
        Assert.Contains(res.Avertissements, a => a.StartsWith("« Nocturne C » non importée"));

        var toutes = await courses.GetAllAsync();
        // Looked up by event code because the base also holds the earlier GP de Test, which has no
        // code.
        var route = (await courses.GetAsync(toutes.Single(c => c.CodeEpreuve == "C0512").Id))!;
        // The old type of race 1 is expected as ContreLaMontre, and organiser club id 5 is
        // resolved to its name through Club_organisateurs.
        Assert.Equal(("Lyon", 10, FormatCourse.ContreLaMontre, "VC Organisateur"),
            (route.Lieu, route.NombreDeTours, route.Format, route.ClubOrganisateur?.Nom));
        // Each filled old official column becomes one Officiel row with its role; ordering by role
        // keeps the comparison free of insertion order.
        Assert.Equal([(RoleOfficiel.President, "DUPONT Jean"), (RoleOfficiel.Chronometreur1, "MARTIN Luc")],
            route.Officiels.OrderBy(o => o.Role).Select(o => (o.Role, o.NomPrenom)));
        Assert.Equal(80.5, route.Categories.Single(c => c.Libelle == "Seniors").DistanceKm);
        Assert.Equal(60, route.Series.Single(s => s.Libelle == "1ère").DecalageSecondes);
        Assert.Equal("Dossard 3 - COUREUR3 Paul : Chute au km 12", route.FaitsDeCourse);

        var engages = await new EfEngagementRepository(b.Factory).GetByCourseAsync(route.Id);
        // The entries kept are the first ten by bib, 1 to 10.
        Assert.Equal(Enumerable.Range(1, 10), engages.Select(e => e.Dossard));
        // Bib 1 carries licence 12340001, so it is linked to the licensee stored before the
        // import.
        Assert.Equal(existant.Id, engages[0].LicencieId);
        // Category and series are resolved from the old lookup ids, and the old club text becomes
        // the club of the new licensee.
        Assert.Equal(("Seniors", "1ère", "AC Test"), (engages[1].Categorie, engages[1].Serie, engages[1].Licencie.Club?.Nom));
        var resultats = await new EfResultatEtapeRepository(b.Factory).GetByCourseAsync(route.Id);
        Assert.Equal((1, TimeSpan.FromHours(1), StatutCoureur.Classe),
            resultats.Where(r => r.Engagement.Dossard == 2).Select(r => (r.RangScratch ?? 0, r.Temps ?? default, r.Statut)).Single());
        Assert.Equal(StatutCoureur.Abandon, resultats.Single(r => r.Engagement.Dossard == 1).Statut);

        var cx = (await courses.GetAsync(toutes.Single(c => c.CodeEpreuve == "C4100123").Id))!;
        Assert.Equal((FormatCourse.EnLigne, $"Course régulière{Environment.NewLine}Aucun incident"), (cx.Format, cx.Communique));
        // Entry 101 reuses the stored licensee and has no UCI id; entry 102, with an empty FFC
        // licence, gets a new licensee holding UCI id 10099.
        var engagesCx = await new EfEngagementRepository(b.Factory).GetByCourseAsync(cx.Id);
        // The old bib 7 is taken twice: the second entry gets the next number past it.
        Assert.Equal([(7, existant.Id, (string?)null), (8, engagesCx[1].LicencieId, "10099")],
            engagesCx.Select(e => (e.Dossard, e.LicencieId, e.Licencie.UciId)));
        var resultatsCx = await new EfResultatEtapeRepository(b.Factory).GetByCourseAsync(cx.Id);
        Assert.Equal([(7, 1, TimeSpan.FromMinutes(50), 2), (8, 2, TimeSpan.FromSeconds(3100), 2)],
            resultatsCx.OrderBy(r => r.RangScratch).Select(r => (r.Engagement.Dossard, r.RangScratch ?? 0, r.Temps ?? default, r.NombreDeTours)));
        // Passages take the entry's transponder, 555 for bib 7; entry 102 has none, so its passage
        // uses M followed by its new engagement id, and the times 150000, 155000 and 300000 become
        // 1500, 1550 and 3000 seconds.
        var passages = await new EfPassageRepository(b.Factory).GetByCourseAsync(cx.Id);
        Assert.Equal([("555", 1, TimeSpan.FromSeconds(1500)), ($"M{engagesCx[1].Id}", 1, TimeSpan.FromSeconds(1550)), ("555", 2, TimeSpan.FromSeconds(3000))],
            passages.OrderBy(p => p.TempsPassage).Select(p => (p.NumeroTranspondeur, p.NumeroTour, p.TempsPassage)));

        Assert.Equal([("555", (int?)7), ("556", null)],
            (await new EfTranspondeurRepository(b.Factory).GetAllAsync()).OrderBy(t => t.Numero).Select(t => (t.Numero, t.NumeroRapide)));
        await using var db = await b.Factory.CreateDbContextAsync();
        Assert.Equal(30m, (await db.PrixFederation.SingleAsync(p => p.GrilleId == 70)).Prix);
    }

    [Fact]
    public async Task Les_echecs_de_l_extraction_donnent_leur_message()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        var import = new EfAncienneVersionImport(b.Factory, Runner, new FileLicenseService(path: Path.Combine(b.Dossier, "absente.lic")));
        // The folder is not created yet: the three checks below go from a missing folder to an
        // empty one to one with an unreadable table, and must run in this order.
        string dossier = Path.Combine(b.Dossier, "ancienne");

        var ex = await Assert.ThrowsAsync<ExportHfException>(() => import.AnalyserAsync(dossier));
        Assert.Equal("Dossier de l'ancienne base introuvable : " + dossier, ex.Message);

        Directory.CreateDirectory(dossier);
        ex = await Assert.ThrowsAsync<ExportHfException>(() => import.AnalyserAsync(dossier));
        Assert.Equal("Aucun fichier de données (.fic) dans : " + dossier, ex.Message);

        // A valid Courses table next to an Engagement table that is not JSON: the message names
        // only the unreadable file.
        Table(dossier, "Courses", new { IDCourses = 1 });
        File.WriteAllText(Path.Combine(dossier, "Engagement.fic"), "{ pas une table");
        ex = await Assert.ThrowsAsync<ExportHfException>(() => import.AnalyserAsync(dossier));
        Assert.Equal("Extraction incomplète : au moins un fichier de l'ancienne base est illisible. Fichier(s) : Engagement.fic.", ex.Message);
    }
}
