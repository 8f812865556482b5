/*
 * Exercises the EF repositories for races, entries, passages, stage results and race facts against
 * a fresh migrated SQLite base for each test. CourseEtDeuxCoureursAsync seeds the common starting
 * point: two licensees and one race with one category and one official. Each test then drives one
 * repository through its write calls and checks the outcome by reading back through the
 * repositories.
 */
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;
using DrareTo.Infrastructure.Persistence;

namespace DrareTo.Tests.Infrastructure;

public class CourseEngagementRepositoryTests
{
    /// <summary>
    /// Returns the race with its generated id and both licensees, whose ids the tests use to link
    /// entries.
    /// </summary>
    private static async Task<(Course course, Licencie a, Licencie b)> CourseEtDeuxCoureursAsync(BaseTemporaire b)
    {
        var licencies = new EfLicencieRepository(b.Factory);
        var a = await licencies.AddAsync(new Licencie { NumeroLicence = "100", Nom = "Anquetil", Prenom = "Jacques" });
        var c = await licencies.AddAsync(new Licencie { NumeroLicence = "200", Nom = "Poulidor", Prenom = "Raymond" });
        var course = await new EfCourseRepository(b.Factory).AddAsync(new Course
        {
            Nom = "GP de Lyon", Date = new DateOnly(2026, 6, 1),
            Categories = [new CategorieCourse { Libelle = "Seniors" }],
            Officiels = [new Officiel { Role = RoleOfficiel.President, NomPrenom = "M. Arbitre" }],
        });
        return (course, a, c);
    }

    [Fact]
    public async Task Course_creee_dupliquee_avec_ou_sans_engages_puis_supprimee()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        var courses = new EfCourseRepository(b.Factory);
        var engagements = new EfEngagementRepository(b.Factory);
        var (course, a, _) = await CourseEtDeuxCoureursAsync(b);
        await engagements.AddAsync(new Engagement { CourseId = course.Id, LicencieId = a.Id, Dossard = 5, Statut = StatutCoureur.Abandon });

        // One copy without entries and one with them, both taken from the original race with its
        // single abandoned entry.
        var vide = await courses.DuplicateAsync(course.Id);
        var pleine = await courses.DuplicateAsync(course.Id, avecEngagements: true);

        var relue = await courses.GetAsync(vide.Id);
        // The copy's name gets the suffix (copie), and its category and official are copied over.
        Assert.Equal("GP de Lyon (copie)", relue!.Nom);
        Assert.Single(relue.Categories);
        Assert.Single(relue.Officiels);
        Assert.Empty(await engagements.GetByCourseAsync(vide.Id));
        var copie = Assert.Single(await engagements.GetByCourseAsync(pleine.Id));
        // The copied entry keeps its bib and licensee, but its status is reset from Abandon to
        // EnCourse.
        Assert.Equal((5, a.Id, StatutCoureur.EnCourse), (copie.Dossard, copie.LicencieId, copie.Statut));

        // Deleting the original leaves the copy's entry in place, so the copy shares no rows with
        // it.
        await courses.DeleteAsync(course.Id);
        Assert.Null(await courses.GetAsync(course.Id));
        Assert.Single(await engagements.GetByCourseAsync(pleine.Id));
    }

    [Fact]
    public async Task Engages_dossard_suivant_deplacement_et_partants()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        var engagements = new EfEngagementRepository(b.Factory);
        var (course, a, c) = await CourseEtDeuxCoureursAsync(b);

        // A race with no entries starts at bib 1.
        Assert.Equal(1, await engagements.NextDossardAsync(course.Id));
        var e1 = await engagements.AddAsync(new Engagement { CourseId = course.Id, LicencieId = a.Id, Dossard = 1 });
        var e7 = await engagements.AddAsync(new Engagement { CourseId = course.Id, LicencieId = c.Id, Dossard = 7, NumeroTranspondeur = "77" });
        // The next bib is one past the highest, 8 after bibs 1 and 7, not the free number 2.
        Assert.Equal(8, await engagements.NextDossardAsync(course.Id));
        Assert.True(await engagements.DossardExistsAsync(course.Id, 7));
        // exceptId leaves the entry itself out of the check, so an edited entry can keep its own
        // bib.
        Assert.False(await engagements.DossardExistsAsync(course.Id, 7, exceptId: e7.Id));

        // Moving the rider of bib 7 up one place: the bibs stay, the riders swap.
        Assert.Equal([1], await engagements.DeplacerAsync(course.Id, [e7.Id], -1));
        // After the move, bib 1 holds rider c with transponder 77 and bib 7 holds rider a with
        // none, so the transponder follows the rider; moving up one place went to the previous
        // used bib, 1, not 6, and the call returned that bib.
        var apres = (await engagements.GetByCourseAsync(course.Id)).OrderBy(e => e.Dossard).ToList();
        Assert.Equal((c.Id, "77"), (apres[0].LicencieId, apres[0].NumeroTranspondeur));
        Assert.Equal((a.Id, (string?)null), (apres[1].LicencieId, apres[1].NumeroTranspondeur));

        // Listed entries become EnCourse and every other entry of the race becomes NonPartant.
        await engagements.SetPartantsAsync(course.Id, [e1.Id]);
        Assert.Equal(StatutCoureur.EnCourse, (await engagements.GetAsync(e1.Id))!.Statut);
        Assert.Equal(StatutCoureur.NonPartant, (await engagements.GetAsync(e7.Id))!.Statut);
    }

    [Fact]
    public async Task Passages_puce_trouvee_quel_que_soit_le_remplissage_et_relecture_refusee()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        var (course, a, _) = await CourseEtDeuxCoureursAsync(b);
        var e = await new EfEngagementRepository(b.Factory).AddAsync(
            new Engagement { CourseId = course.Id, LicencieId = a.Id, Dossard = 3, NumeroTranspondeur = "0042" });
        var passages = new EfPassageRepository(b.Factory);

        // Chip numbers match without surrounding spaces and leading zeros: "42" and " 000042 "
        // both find the entry stored with "0042", while "43" finds nothing.
        Assert.Equal(e.Id, (await passages.FindEngagementAsync(course.Id, "42"))!.Id);
        Assert.Equal(3, (await passages.FindEngagementAsync(course.Id, " 000042 "))!.Dossard);
        Assert.Null(await passages.FindEngagementAsync(course.Id, "43"));

        // Builds a read of chip puce at s seconds; only chip 0042 is linked to the entry, and the
        // other chip is unknown.
        Passage Lu(string puce, double s) => new()
        {
            CourseId = course.Id, EngagementId = puce == "0042" ? e.Id : null, NumeroTranspondeur = puce,
            TempsPassage = TimeSpan.FromSeconds(s), HorodatageReception = new DateTime(2026, 6, 1, 14, 0, 0),
        };
        Assert.True(await passages.AddPassageAsync(Lu("0042", 600)));
        // The same chip at the same time is refused, and AddPassageAsync returns false.
        Assert.False(await passages.AddPassageAsync(Lu("0042", 600)));
        // A read less than a second after the previous one takes its recorded time.
        Assert.True(await passages.AddPassageAsync(Lu("0099", 600.4)));
        // Two rows remain, the first read and the unknown chip's read; lus[1] is the later one at
        // 600.4 s.
        var lus = (await passages.GetByCourseAsync(course.Id)).OrderBy(p => p.TempsPassage).ToList();
        Assert.Equal(2, lus.Count);
        Assert.Equal(TimeSpan.FromSeconds(600), lus[1].TempsPassageEnregistre);
    }

    [Fact]
    public async Task Resultats_upsert_renumerotation_et_effacement_des_classes()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        var (course, a, c) = await CourseEtDeuxCoureursAsync(b);
        var engagements = new EfEngagementRepository(b.Factory);
        var ea = await engagements.AddAsync(new Engagement { CourseId = course.Id, LicencieId = a.Id, Dossard = 1 });
        var ec = await engagements.AddAsync(new Engagement { CourseId = course.Id, LicencieId = c.Id, Dossard = 2 });
        var resultats = new EfResultatEtapeRepository(b.Factory);

        // A second upsert for the same entry replaces the first row instead of adding one: 61
        // minutes, rank 1, and 10 laps from the optional last argument.
        await resultats.UpsertAsync(course.Id, ea.Id, StatutCoureur.Classe, TimeSpan.FromMinutes(60), 2, 0);
        await resultats.UpsertAsync(course.Id, ea.Id, StatutCoureur.Classe, TimeSpan.FromMinutes(61), 1, 0, 10);
        // A non-starter with no time and no rank still gets a row.
        await resultats.UpsertAsync(course.Id, ec.Id, StatutCoureur.NonPartant, null, null, 0);
        var r = Assert.Single(await resultats.GetByCourseAsync(course.Id), x => x.EngagementId == ea.Id);
        Assert.Equal((TimeSpan.FromMinutes(61), (int?)1, 10), (r.Temps, r.RangScratch, r.NombreDeTours));

        // Ranks follow the list order, 1 for ec and 2 for ea, whatever their status or earlier
        // rank.
        await resultats.RenumeroterAsync(course.Id, [ec.Id, ea.Id]);
        Assert.Equal([(ec.Id, (int?)1), (ea.Id, 2)],
            (await resultats.GetByCourseAsync(course.Id)).OrderBy(x => x.RangScratch).Select(x => (x.EngagementId, x.RangScratch)));

        // Only rows with status Classe are removed; the non-starter's row stays even though it now
        // holds rank 1.
        await resultats.SupprimerClassesAsync(course.Id);
        Assert.Equal(ec.Id, Assert.Single(await resultats.GetByCourseAsync(course.Id)).EngagementId);
    }

    [Fact]
    public async Task Faits_de_course_ajoutes_modifies_supprimes()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        var (course, _, _) = await CourseEtDeuxCoureursAsync(b);
        var faits = new EfFaitDeCourseRepository(b.Factory);

        // Saving without an id inserts a row; saving again with that id updates the same row, as
        // the single row read back shows.
        var f = await faits.SaveAsync(new FaitDeCourse { CourseId = course.Id, Dossard = 12, NomPrenom = "X", Fait = "Poussette" });
        await faits.SaveAsync(new FaitDeCourse { Id = f.Id, CourseId = course.Id, Dossard = 12, NomPrenom = "X", Fait = "Poussette", Penalite = true });
        var lu = Assert.Single(await faits.GetByCourseAsync(course.Id));
        Assert.True(lu.Penalite);

        await faits.DeleteAsync(f.Id);
        Assert.Empty(await faits.GetByCourseAsync(course.Id));
    }
}
