/*
 * Copies a race from one machine to another as a versioned dossier. Export reads the race, and on
 * request its entries, from the repositories and flattens them into DTOs, turning dates and times
 * into fixed-format invariant strings. Import checks the version and builds a new race with its
 * categories, series and officials. It saves that race first to obtain its id, then replays each
 * entry: it finds or creates the rider and moves a bib that is already taken. The three
 * repositories are the only state shared between calls.
 */
using System.Globalization;
using DrareTo.Application.Engagements;
using DrareTo.Application.Licencies;
using DrareTo.Domain.Entities;

namespace DrareTo.Application.Courses;

/// <summary>Transfert de course d'un ordinateur à l'autre.</summary>
/// <remarks>
/// La course part avec son paramétrage, ses catégories, ses séries, ses officiels, et — sur
/// demande — les engagements. Les licenciés voyagent avec chaque engagement, avec de quoi les
/// reconnaître : le numéro de licence, puis l'identifiant UCI. L'import fait correspondre
/// l'existant en premier ; il crée, à défaut. Les dates et les heures voyagent sous forme de
/// chaîne à format fixe.
/// </remarks>
public sealed class TransfertCourseService
{
    /// <summary>
    /// Stamped into every exported dossier. Import rejects only a higher version, so dossiers of
    /// this version or older are read as they are.
    /// </summary>
    private const int VersionFormat = 1;
    /// <summary>
    /// Export and import use the same pattern with the invariant culture, so the date strings do
    /// not depend on either machine's regional settings. A string that does not match this pattern
    /// gives null in Date.
    /// </summary>
    private const string FormatDate = "yyyy-MM-dd";
    /// <summary>
    /// Literal colons must be escaped in a custom TimeSpan format. A start time of 9 h 05 is
    /// written as "09:05:00", and Heure reads it back.
    /// </summary>
    private const string FormatHeure = "hh\\:mm\\:ss";

    private readonly ICourseRepository _courses;
    private readonly IEngagementRepository _engagements;
    private readonly ILicencieRepository _licencies;

    public TransfertCourseService(ICourseRepository courses, IEngagementRepository engagements,
        ILicencieRepository licencies)
    {
        _courses = courses;
        _engagements = engagements;
        _licencies = licencies;
    }

    /// <summary>Le dossier d'une course, ou rien quand elle n'existe pas.</summary>
    public async Task<DossierCourse?> ExporterAsync(int courseId, bool avecEngagements,
        CancellationToken ct = default)
    {
        var course = await _courses.GetAsync(courseId, ct);
        // A missing race gives null rather than an empty dossier, so the caller can tell the two
        // apart.
        if (course is null)
            return null;

        // The organising club travels only by name and FFC code. Import resolves it through
        // EnsureClubAsync, not by an identifier.
        var dto = new CourseDto(
            course.Nom,
            course.CodeEpreuve,
            course.Date.ToString(FormatDate, CultureInfo.InvariantCulture),
            course.Lieu,
            course.Type,
            course.Format,
            course.NombreDeToursClm,
            course.DistanceKm,
            course.DistanceTourKm,
            course.NombreDeTours,
            course.DelaiPourcentage,
            course.ClassementEquipe,
            course.ClassementEquipeParPoints,
            course.ClassementEquipeParTemps,
            course.ClassementEquipeNbCoureurs,
            course.ClubOrganisateur?.Nom,
            course.ClubOrganisateur?.CodeFFC,
            course.Communique,
            course.FaitsDeCourse,
            course.EnteteImage,
            course.Categories.Select(Groupe).ToList(),
            course.Series.Select(Groupe).ToList(),
            course.Officiels
                .Select(o => new OfficielDto(o.Role, o.NomPrenom, o.ComiteRegional, o.Qualification))
                .ToList());

        // Stays null when entries are not requested. Import then treats the null as an empty list
        // and takes back zero entries.
        IReadOnlyList<EngagementDto>? engagements = null;
        if (avecEngagements)
        {
            // An entry without a loaded rider gets empty licence, name and first name in its rider
            // DTO. On import that rider matches nothing and, having neither name nor first name,
            // is skipped.
            engagements = (await _engagements.GetByCourseAsync(courseId, ct))
                .Select(e => new EngagementDto(
                    e.Dossard,
                    e.NumeroTranspondeur,
                    e.Categorie,
                    e.Serie,
                    e.Montant,
                    e.Paye,
                    e.Internet,
                    e.HeureDepart?.ToString(FormatHeure, CultureInfo.InvariantCulture),
                    e.Statut,
                    new LicencieDto(
                        e.Licencie?.NumeroLicence ?? string.Empty,
                        e.Licencie?.Nom ?? string.Empty,
                        e.Licencie?.Prenom ?? string.Empty,
                        e.Licencie?.DateNaissance?.ToString(FormatDate, CultureInfo.InvariantCulture),
                        e.Licencie?.Sexe,
                        e.Licencie?.UciId,
                        e.Licencie?.Nip,
                        e.Licencie?.Nationalite,
                        e.Licencie?.Categorie,
                        e.Licencie?.Club?.Nom,
                        e.Licencie?.Club?.CodeFFC)))
                .ToList();
        }

        // The export stamp uses the machine's local time.
        return new DossierCourse(VersionFormat, DateTime.Now, dto, engagements);
    }

    /// <summary>
    /// The two overloads put categories and series into the same DTO shape. Import rebuilds each
    /// list separately from its own field.
    /// </summary>
    private static GroupeCourseDto Groupe(CategorieCourse c)
        => new(c.Libelle, c.DistanceKm, c.NombreDeTours, c.DecalageSecondes);

    private static GroupeCourseDto Groupe(SerieCourse s)
        => new(s.Libelle, s.DistanceKm, s.NombreDeTours, s.DecalageSecondes);

    /// <summary>Crée la course du dossier et reprend ses engagements.</summary>
    /// <returns>L'identifiant de la course créée et le nombre d'engagements repris.</returns>
    public async Task<(int CourseId, int Repris)> ImporterAsync(DossierCourse dossier,
        CancellationToken ct = default)
    {
        // Rejects the file before anything is written, so no partial race is created.
        if (dossier.Version > VersionFormat)
            throw new NotSupportedException(
                $"Fichier au format {dossier.Version} : mettez R-Cycling à jour pour le lire.");

        var d = dossier.Course;
        // Always creates a new race and never merges into an existing one. A missing or malformed
        // date falls back to today. The CLM lap count is raised to at least 1, so 0 becomes 1.
        var course = new Course
        {
            Nom = d.Nom,
            CodeEpreuve = d.CodeEpreuve,
            Date = Date(d.Date) ?? DateOnly.FromDateTime(DateTime.Today),
            Lieu = d.Lieu,
            Type = d.Type,
            Format = d.Format,
            NombreDeToursClm = Math.Max(1, d.NombreDeToursClm),
            DistanceKm = d.DistanceKm,
            DistanceTourKm = d.DistanceTourKm,
            NombreDeTours = d.NombreDeTours,
            DelaiPourcentage = d.DelaiPourcentage,
            ClassementEquipe = d.ClassementEquipe,
            ClassementEquipeParPoints = d.ClassementEquipeParPoints,
            ClassementEquipeParTemps = d.ClassementEquipeParTemps,
            ClassementEquipeNbCoureurs = d.ClassementEquipeNbCoureurs,
            Communique = d.Communique,
            FaitsDeCourse = d.FaitsDeCourse,
            EnteteImage = d.EnteteImage,
        };

        // A blank or whitespace club name leaves the race without an organising club.
        if (!string.IsNullOrWhiteSpace(d.ClubOrganisateur))
        {
            var club = await _courses.EnsureClubAsync(d.ClubOrganisateur, d.ClubOrganisateurCodeFFC, ct);
            course.ClubOrganisateurId = club.Id;
        }

        foreach (var g in d.Categories)
            course.Categories.Add(new CategorieCourse
            {
                Libelle = g.Libelle,
                DistanceKm = g.DistanceKm,
                NombreDeTours = g.NombreDeTours,
                DecalageSecondes = g.DecalageSecondes,
            });

        foreach (var g in d.Series)
            course.Series.Add(new SerieCourse
            {
                Libelle = g.Libelle,
                DistanceKm = g.DistanceKm,
                NombreDeTours = g.NombreDeTours,
                DecalageSecondes = g.DecalageSecondes,
            });

        foreach (var o in d.Officiels)
            course.Officiels.Add(new Officiel
            {
                Role = o.Role,
                NomPrenom = o.NomPrenom,
                ComiteRegional = o.ComiteRegional,
                Qualification = o.Qualification,
            });

        // The race must be saved before the entries, because each entry needs the new courseId.
        // Categories, series and officials added to the race's collections are handed to SaveAsync
        // with it.
        var courseId = await _courses.SaveAsync(course, ct);

        var repris = 0;
        // When the dossier was exported without entries, the loop does not run and the method
        // returns zero entries taken back.
        foreach (var e in dossier.Engagements ?? Array.Empty<EngagementDto>())
        {
            var licencie = await ResoudreLicencieAsync(e.Licencie, ct);
            // A skipped entry is not added to the count that is returned.
            if (licencie is null)
                continue;

            // Un dossard déjà pris dans la course cède la place au suivant libre
            var dossard = await _engagements.DossardExistsAsync(courseId, e.Dossard, null, ct)
                ? await _engagements.NextDossardAsync(courseId, ct)
                : e.Dossard;

            // HeureDepart becomes null when the exported string is absent or does not match the
            // time format.
            await _engagements.AddAsync(new Engagement
            {
                CourseId = courseId,
                LicencieId = licencie.Id,
                Dossard = dossard,
                NumeroTranspondeur = e.NumeroTranspondeur,
                Categorie = e.Categorie,
                Serie = e.Serie,
                Montant = e.Montant,
                Paye = e.Paye,
                Internet = e.Internet,
                HeureDepart = Heure(e.HeureDepart),
                Statut = e.Statut,
            }, ct);
            repris++;
        }

        return (courseId, repris);
    }

    /// <summary>Le licencié existant — par numéro de licence, puis par identifiant UCI — ou un nouveau.</summary>
    /// <returns>Rien quand le licencié est inconnu et n'a ni nom ni prénom.</returns>
    private async Task<Licencie?> ResoudreLicencieAsync(LicencieDto d, CancellationToken ct)
    {
        // The licence number is checked first. The UCI id is tried only when there is no licence
        // match.
        Licencie? existant = null;
        if (!string.IsNullOrWhiteSpace(d.NumeroLicence))
            existant = await _licencies.GetByNumeroAsync(d.NumeroLicence, ct);
        if (existant is null && !string.IsNullOrWhiteSpace(d.UciId))
            existant = await _licencies.GetByUciIdAsync(d.UciId, ct);
        // A matched rider is returned as stored, and the rider fields carried in the dossier are
        // ignored for it.
        if (existant is not null)
            return existant;

        // A rider with neither name nor first name is not created, and its entry is dropped by the
        // caller.
        if (string.IsNullOrWhiteSpace(d.Nom) && string.IsNullOrWhiteSpace(d.Prenom))
            return null;

        int? clubId = null;
        // The rider's club is found or created by name and code, the same way as the organising
        // club.
        if (!string.IsNullOrWhiteSpace(d.Club))
        {
            var club = await _courses.EnsureClubAsync(d.Club, d.ClubCodeFFC, ct);
            clubId = club.Id;
        }

        // ASynchroniser is set exactly when a UCI id was provided.
        return await _licencies.AddAsync(new Licencie
        {
            NumeroLicence = d.NumeroLicence,
            Nom = d.Nom,
            Prenom = d.Prenom,
            DateNaissance = Date(d.DateNaissance),
            Sexe = d.Sexe,
            UciId = d.UciId,
            Nip = d.Nip,
            Nationalite = d.Nationalite,
            Categorie = d.Categorie,
            ClubId = clubId,
            ASynchroniser = !string.IsNullOrWhiteSpace(d.UciId),
        }, ct);
    }

    /// <summary>
    /// Gives null for null, empty or malformed text, since TryParseExact returns false in those
    /// cases.
    /// </summary>
    private static DateOnly? Date(string? texte)
        => DateOnly.TryParseExact(texte, FormatDate, CultureInfo.InvariantCulture, DateTimeStyles.None,
            out var date)
            ? date
            : null;

    /// <summary>
    /// Like Date, gives null for any text that does not match the fixed hours:minutes:seconds
    /// format.
    /// </summary>
    private static TimeSpan? Heure(string? texte)
        => TimeSpan.TryParseExact(texte, FormatHeure, CultureInfo.InvariantCulture, out var heure)
            ? heure
            : null;
}
