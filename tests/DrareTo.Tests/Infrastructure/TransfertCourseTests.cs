/*
 * Round-trips a race through the .rcourse file. A race with categories, series, officials and
 * three entries is exported from one temporary database, serialised and deserialised with the
 * file's JSON options, then imported into a second database. On import each entry is re-linked to
 * a local licence holder found by licence number or by UCI id, and a holder is created when
 * neither matches. The test also covers an export without entries and an unknown race id.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using DrareTo.Application.Courses;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;
using DrareTo.Infrastructure.Persistence;

namespace DrareTo.Tests.Infrastructure;

/// <summary>Fichier de course (<c>.rcourse</c>) : export d'une base, import dans une autre.</summary>
public class TransfertCourseTests
{
    /// <summary>Options du fichier, comme <c>CoursesViewModel</c> l'écrit et le relit.</summary>
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

    /// <summary>
    /// Each call builds a service over the three repositories of the given database, so export and
    /// import can target different databases.
    /// </summary>
    private static TransfertCourseService Service(BaseTemporaire b)
        => new(new EfCourseRepository(b.Factory), new EfEngagementRepository(b.Factory), new EfLicencieRepository(b.Factory));

    /// <summary>
    /// Going through serialisation means the assertions see what a file would really contain,
    /// including enums written as strings.
    /// </summary>
    private static DossierCourse Fichier(DossierCourse? dossier)
        => JsonSerializer.Deserialize<DossierCourse>(JsonSerializer.Serialize(dossier, Json), Json)!;

    [Fact]
    public async Task Une_course_exportee_avec_ou_sans_engages_revient_dans_une_autre_base()
    {
        await using var source = await BaseTemporaire.CreerAsync();
        var courses = new EfCourseRepository(source.Factory);
        // The target database never receives this club directly, so its name reappearing on the
        // imported race shows the export carries the organiser.
        var club = await courses.EnsureClubAsync("VC Organisateur", "0512001");
        var course = new Course
        {
            Nom = "GP de Test", CodeEpreuve = "C0512", Date = new(2026, 5, 1), Lieu = "Lyon", Format = FormatCourse.ContreLaMontre,
            NombreDeToursClm = 2, DistanceKm = 80.5, NombreDeTours = 10, ClassementEquipe = true, ClubOrganisateurId = club.Id,
            Communique = "RAS",
        };
        course.Categories.Add(new CategorieCourse { Libelle = "Seniors", DistanceKm = 80.5, DecalageSecondes = 30 });
        course.Series.Add(new SerieCourse { Libelle = "1ère", NombreDeTours = 8 });
        course.Officiels.Add(new Officiel { Role = RoleOfficiel.President, NomPrenom = "DUPONT Jean", ComiteRegional = "ARA" });
        int id = await courses.SaveAsync(course);
        var licencies = new EfLicencieRepository(source.Factory);
        var engagements = new EfEngagementRepository(source.Factory);
        (string Licence, string? Uci, string Nom, int Dossard)[] coureurs = [("100001", null, "PAR LICENCE", 1), ("ANC-9", "10012345678", "PAR UCI", 2), ("100003", null, "NOUVEAU", 3)];
        foreach (var c in coureurs)
        {
            var l = await licencies.AddAsync(new Licencie { NumeroLicence = c.Licence, UciId = c.Uci, Nom = c.Nom, Prenom = "X" });
            await engagements.AddAsync(new Engagement { CourseId = id, LicencieId = l.Id, Dossard = c.Dossard, Categorie = "Seniors", Montant = 8m, HeureDepart = new(14, 0, 30) });
        }

        // Without entries the file's Engagements is null, not an empty list.
        var sans = Fichier(await Service(source).ExporterAsync(id, avecEngagements: false));
        Assert.Null(sans.Engagements);
        var avec = Fichier(await Service(source).ExporterAsync(id, avecEngagements: true));
        // A hand-edited file: the last entry carries a bib that another already has.
        avec = avec with { Engagements = [.. avec.Engagements!.Take(2), avec.Engagements![2] with { Dossard = 1 }] };
        // An id with no saved race exports null rather than throwing.
        Assert.Null(await Service(source).ExporterAsync(id + 99, true));

        await using var cible = await BaseTemporaire.CreerAsync();
        var licenciesCible = new EfLicencieRepository(cible.Factory);
        var parLicence = await licenciesCible.AddAsync(new Licencie { NumeroLicence = "100001", Nom = "LOCAL" });
        var parUci = await licenciesCible.AddAsync(new Licencie { NumeroLicence = "999", UciId = "10012345678", Nom = "LOCAL UCI" });

        // A file without entries reports zero entries taken over.
        Assert.Equal(0, (await Service(cible).ImporterAsync(sans)).Repris);
        (int nouvelle, int repris) = await Service(cible).ImporterAsync(avec);
        // All three entries are taken over, even though the edited file gives two of them bib 1.
        Assert.Equal(3, repris);
        var lue = (await new EfCourseRepository(cible.Factory).GetAsync(nouvelle))!;
        Assert.Equal(("GP de Test", "C0512", new DateOnly(2026, 5, 1), FormatCourse.ContreLaMontre, 2, 80.5, true, "VC Organisateur", "RAS"),
            (lue.Nom, lue.CodeEpreuve, lue.Date, lue.Format, lue.NombreDeToursClm, lue.DistanceKm, lue.ClassementEquipe, lue.ClubOrganisateur?.Nom, lue.Communique));
        Assert.Equal(("Seniors", 80.5, 30), lue.Categories.Select(c => (c.Libelle, c.DistanceKm ?? 0, c.DecalageSecondes)).Single());
        Assert.Equal(("1ère", 8), lue.Series.Select(s => (s.Libelle, s.NombreDeTours ?? 0)).Single());
        Assert.Equal((RoleOfficiel.President, "DUPONT Jean", "ARA"), lue.Officiels.Select(o => (o.Role, o.NomPrenom, o.ComiteRegional)).Single());

        var engages = await new EfEngagementRepository(cible.Factory).GetByCourseAsync(nouvelle);
        // The first two entries point to the holders that already existed in the target. The third
        // carried bib 1 in the file and ends up with 3, so import does not keep a bib that is
        // already taken.
        Assert.Equal([(1, parLicence.Id), (2, parUci.Id), (3, engages[2].LicencieId)], engages.Select(e => (e.Dossard, e.LicencieId)));
        // The third holder was created in the target from the file's data, and the fee and start
        // time carry over unchanged.
        Assert.Equal(("100003", "NOUVEAU", 8m, new TimeSpan(14, 0, 30)),
            (engages[2].Licencie.NumeroLicence, engages[2].Licencie.Nom, engages[2].Montant, engages[2].HeureDepart));
    }
}
