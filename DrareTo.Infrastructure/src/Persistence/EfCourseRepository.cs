/*
 * Stores and edits cycling races (`Course`) and the clubs that organise them, through Entity
 * Framework Core. Each method opens its own short-lived `DrareToDbContext` from the factory and
 * disposes it before returning, so no change tracking carries from one call to the next. Entities
 * that are returned are therefore detached. Read methods use `AsNoTracking` and load only the
 * navigations the caller needs. Write methods either attach a caller-built graph or load the
 * tracked row and copy fields onto it. For the second kind, child collections are reconciled by
 * `Id` (categories, series) or by `Role` (officials) before a single `SaveChangesAsync`.
 */
using Microsoft.EntityFrameworkCore;
using DrareTo.Application.Courses;
using DrareTo.Domain.Entities;

namespace DrareTo.Infrastructure.Persistence;

public sealed class EfCourseRepository : ICourseRepository
{
    /// <summary>
    /// Factory, not a shared context, so concurrent calls on this repository each get their own
    /// context.
    /// </summary>
    private readonly IDbContextFactory<DrareToDbContext> _factory;

    public EfCourseRepository(IDbContextFactory<DrareToDbContext> factory) => _factory = factory;

    /// <summary>
    /// Lists every race with its organising club, newest date first and, on the same date, by name
    /// ascending; an empty table yields an empty list.
    /// </summary>
    public async Task<IReadOnlyList<Course>> GetAllAsync(CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.Courses
            .AsNoTracking()
            .Include(c => c.ClubOrganisateur)
            .OrderByDescending(c => c.Date).ThenBy(c => c.Nom)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Loads one race with its club, categories, series and officials, or null when no row has that
    /// id; entries are not included.
    /// </summary>
    public async Task<Course?> GetAsync(int id, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.Courses
            .AsNoTracking()
            .Include(c => c.ClubOrganisateur)
            .Include(c => c.Categories)
            .Include(c => c.Series)
            .Include(c => c.Officiels)
            .FirstOrDefaultAsync(c => c.Id == id, ct);
    }

    /// <summary>
    /// Inserts the caller's graph as new; after saving, EF writes any store-generated keys back
    /// onto the same instance, which is returned.
    /// </summary>
    public async Task<Course> AddAsync(Course course, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        db.Courses.Add(course);
        await db.SaveChangesAsync(ct);
        return course;
    }

    /// <summary>
    /// `Update` on a detached graph marks the race and the reachable entities as modified, or added
    /// when their key is unset, so the whole graph is written back.
    /// </summary>
    public async Task UpdateAsync(Course course, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        db.Courses.Update(course);
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Overwrites both texts together, so passing null for one clears it. An unknown id is silently
    /// ignored.
    /// </summary>
    public async Task SaveCommuniqueAsync(int courseId, string? communique, string? faitsDeCourse, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // `FindAsync` takes the key values as an object array.
        var c = await db.Courses.FindAsync(new object?[] { courseId }, ct).ConfigureAwait(false);
        if (c is null) return;
        c.Communique = communique;
        c.FaitsDeCourse = faitsDeCourse;
        await db.SaveChangesAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Same as `SaveCommuniqueAsync` but touches only `FaitsDeCourse`, leaving the communiqué as
    /// stored.
    /// </summary>
    public async Task UpdateFaitsTexteAsync(int courseId, string? faitsDeCourse, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var c = await db.Courses.FindAsync(new object?[] { courseId }, ct).ConfigureAwait(false);
        if (c is null) return;
        c.FaitsDeCourse = faitsDeCourse;
        await db.SaveChangesAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// A missing id is a no-op rather than an error; `SaveChangesAsync` runs only when a row was
    /// found.
    /// </summary>
    public async Task DeleteAsync(int id, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var course = await db.Courses.FindAsync([id], ct);
        if (course is not null)
        {
            db.Courses.Remove(course);
            await db.SaveChangesAsync(ct);
        }
    }

    /// <summary>
    /// Creates a new race from an existing one and returns the saved copy. Missing source ids throw
    /// `InvalidOperationException`.
    /// </summary>
    public async Task<Course> DuplicateAsync(int id, bool avecEngagements = false, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Loaded untracked, so the source and its children are never modified or re-saved by the
        // `Add` below.
        var source = await db.Courses
            .AsNoTracking()
            .Include(c => c.Categories)
            .Include(c => c.Series)
            .Include(c => c.Officiels)
            .FirstOrDefaultAsync(c => c.Id == id, ct)
            ?? throw new InvalidOperationException($"Course {id} introuvable.");

        // Scalars and foreign keys are copied, and the name gets a suffix, e.g. "Grand Prix"
        // becomes "Grand Prix (copie)". The header image bytes are cloned so the two races do not
        // share one array.
        var copy = new Course
        {
            Nom = source.Nom + " (copie)",
            CodeEpreuve = source.CodeEpreuve,
            Date = source.Date,
            Lieu = source.Lieu,
            Type = source.Type,
            Format = source.Format,
            NombreDeToursClm = source.NombreDeToursClm,
            DistanceKm = source.DistanceKm,
            DistanceTourKm = source.DistanceTourKm,
            NombreDeTours = source.NombreDeTours,
            DelaiPourcentage = source.DelaiPourcentage,
            ClassementEquipe = source.ClassementEquipe,
            ClassementEquipeParPoints = source.ClassementEquipeParPoints,
            ClassementEquipeParTemps = source.ClassementEquipeParTemps,
            ClassementEquipeNbCoureurs = source.ClassementEquipeNbCoureurs,
            ClubOrganisateurId = source.ClubOrganisateurId,
            GrilleDePrixId = source.GrilleDePrixId,
            EnteteImage = source.EnteteImage is { } image ? (byte[])image.Clone() : null,
        };
        // Children are rebuilt as new objects without an `Id`, so EF inserts them under the copy
        // instead of moving the source's rows.
        foreach (var cat in source.Categories)
            copy.Categories.Add(new CategorieCourse
            {
                Libelle = cat.Libelle, DistanceKm = cat.DistanceKm,
                NombreDeTours = cat.NombreDeTours, DecalageSecondes = cat.DecalageSecondes,
            });
        foreach (var serie in source.Series)
            copy.Series.Add(new SerieCourse
            {
                Libelle = serie.Libelle, DistanceKm = serie.DistanceKm,
                NombreDeTours = serie.NombreDeTours, DecalageSecondes = serie.DecalageSecondes,
            });
        foreach (var off in source.Officiels)
            copy.Officiels.Add(new Officiel
            {
                Role = off.Role, NomPrenom = off.NomPrenom,
                ComiteRegional = off.ComiteRegional, Qualification = off.Qualification,
            });

        // Entries are copied in bib order with payment and start time kept, but their status is
        // always reset to EnCourse so no result state carries over.
        if (avecEngagements)
        {
            // Heures de départ pré-remplies : une copie change l'horaire,
            // autant reprendre celles de la source (à ajuster ensuite)
            var sourceEngagements = await db.Engagements.AsNoTracking()
                .Where(e => e.CourseId == id).OrderBy(e => e.Dossard).ToListAsync(ct);
            // Entries are read straight from `Engagements` because the source query above does not
            // include them.
            foreach (var e in sourceEngagements)
                copy.Engagements.Add(new Engagement
                {
                    LicencieId = e.LicencieId, Dossard = e.Dossard,
                    NumeroTranspondeur = e.NumeroTranspondeur, Categorie = e.Categorie,
                    Serie = e.Serie, Montant = e.Montant, Paye = e.Paye,
                    Internet = e.Internet, HeureDepart = e.HeureDepart,
                    Statut = Domain.Enums.StatutCoureur.EnCourse,
                });
        }

        // Adding the root adds the whole new graph (children and any entries) in one
        // `SaveChangesAsync`.
        db.Courses.Add(copy);
        await db.SaveChangesAsync(ct);
        return copy;
    }

    /// <summary>
    /// Insert-or-update keyed on `Id`: zero means a new race. Otherwise the stored race is loaded
    /// tracked and edited in place. Returns the race's id, which for an insert is the key EF writes
    /// back after saving.
    /// </summary>
    public async Task<int> SaveAsync(Course course, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        if (course.Id == 0)
        {
            db.Courses.Add(course);
        }
        else
        {
            // An `Id` that matches no row throws instead of inserting.
            var existing = await db.Courses
                .Include(c => c.Categories)
                .Include(c => c.Series)
                .Include(c => c.Officiels)
                .FirstOrDefaultAsync(c => c.Id == course.Id, ct)
                ?? throw new InvalidOperationException($"Course {course.Id} introuvable.");

            existing.Nom = course.Nom;
            existing.CodeEpreuve = course.CodeEpreuve;
            existing.Date = course.Date;
            existing.Lieu = course.Lieu;
            existing.Type = course.Type;
            existing.Format = course.Format;
            existing.NombreDeToursClm = course.NombreDeToursClm;
            existing.DistanceKm = course.DistanceKm;
            existing.DistanceTourKm = course.DistanceTourKm;
            existing.NombreDeTours = course.NombreDeTours;
            existing.DelaiPourcentage = course.DelaiPourcentage;
            existing.ClassementEquipe = course.ClassementEquipe;
            existing.ClassementEquipeParPoints = course.ClassementEquipeParPoints;
            existing.ClassementEquipeParTemps = course.ClassementEquipeParTemps;
            existing.ClassementEquipeNbCoureurs = course.ClassementEquipeNbCoureurs;
            existing.ClubOrganisateurId = course.ClubOrganisateurId;
            existing.GrilleDePrixId = course.GrilleDePrixId;
            // Unlike `DuplicateAsync`, the image array is assigned as given, not cloned.
            existing.EnteteImage = course.EnteteImage;

            // Synchronisation catégories
            foreach (var ex in existing.Categories.ToList())
                if (course.Categories.All(i => i.Id != ex.Id)) db.Remove(ex);
            // Stored categories whose id is absent from the incoming list were removed just above.
            // An incoming `Id` of 0 is added as new. Any other id must already belong to this race
            // or `First` throws.
            foreach (var inc in course.Categories)
            {
                if (inc.Id == 0) { existing.Categories.Add(new CategorieCourse { Libelle = inc.Libelle, DistanceKm = inc.DistanceKm, NombreDeTours = inc.NombreDeTours, DecalageSecondes = inc.DecalageSecondes }); continue; }
                var t = existing.Categories.First(x => x.Id == inc.Id);
                t.Libelle = inc.Libelle; t.DistanceKm = inc.DistanceKm; t.NombreDeTours = inc.NombreDeTours; t.DecalageSecondes = inc.DecalageSecondes;
            }

            // Synchronisation séries
            foreach (var ex in existing.Series.ToList())
                if (course.Series.All(i => i.Id != ex.Id)) db.Remove(ex);
            // Series follow the same three-way rule as categories: removed if absent, added if id
            // 0, else updated field by field.
            foreach (var inc in course.Series)
            {
                if (inc.Id == 0) { existing.Series.Add(new SerieCourse { Libelle = inc.Libelle, DistanceKm = inc.DistanceKm, NombreDeTours = inc.NombreDeTours, DecalageSecondes = inc.DecalageSecondes }); continue; }
                var t = existing.Series.First(x => x.Id == inc.Id);
                t.Libelle = inc.Libelle; t.DistanceKm = inc.DistanceKm; t.NombreDeTours = inc.NombreDeTours; t.DecalageSecondes = inc.DecalageSecondes;
            }

            // Synchronisation officiels (chaque rôle = max 1 entrée actuellement)
            foreach (var inc in course.Officiels)
            {
                // An official counts as empty only when name, regional committee and qualification
                // are all blank. Empty input deletes the stored entry for that role.
                var vide = string.IsNullOrWhiteSpace(inc.NomPrenom)
                        && string.IsNullOrWhiteSpace(inc.ComiteRegional)
                        && string.IsNullOrWhiteSpace(inc.Qualification);
                // Matching is by `Role`, not by `Id`, and only the first entry for a role is
                // considered. Roles not present in the incoming list are left untouched, unlike
                // categories and series.
                var t = existing.Officiels.FirstOrDefault(o => o.Role == inc.Role);
                if (vide) { if (t is not null) db.Remove(t); continue; }
                if (t is null) existing.Officiels.Add(new Officiel { Role = inc.Role, NomPrenom = inc.NomPrenom, ComiteRegional = inc.ComiteRegional, Qualification = inc.Qualification });
                else { t.NomPrenom = inc.NomPrenom; t.ComiteRegional = inc.ComiteRegional; t.Qualification = inc.Qualification; }
            }
        }

        // All field copies, removals and additions above go to the database together here.
        await db.SaveChangesAsync(ct);
        return course.Id;
    }

    // ── Méthodes granulaires ──────────────────────────────────────────────────

    public async Task SaveEnteteAsync(int courseId, byte[]? entete, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var c = await db.Courses.FindAsync(new object?[] { courseId }, ct).ConfigureAwait(false);
        if (c is null) return;
        c.EnteteImage = entete;
        await db.SaveChangesAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Applies the same role-based upsert and delete as `SaveAsync` to one race's officials only.
    /// Unknown course ids are ignored.
    /// </summary>
    public async Task SaveOfficielsAsync(int courseId, IReadOnlyList<Officiel> officiels, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var course = await db.Courses
            .Include(c => c.Officiels)
            .FirstOrDefaultAsync(c => c.Id == courseId, ct);
        if (course is null) return;

        foreach (var inc in officiels)
        {
            var vide = string.IsNullOrWhiteSpace(inc.NomPrenom)
                    && string.IsNullOrWhiteSpace(inc.ComiteRegional)
                    && string.IsNullOrWhiteSpace(inc.Qualification);
            // Example: incoming `{Role = R, all fields blank}` with a stored R entry removes it.
            // With a name set and no stored R, a new entry is added.
            var t = course.Officiels.FirstOrDefault(o => o.Role == inc.Role);
            if (vide) { if (t is not null) db.Remove(t); continue; }
            if (t is null) course.Officiels.Add(new Officiel { Role = inc.Role, NomPrenom = inc.NomPrenom, ComiteRegional = inc.ComiteRegional, Qualification = inc.Qualification });
            else { t.NomPrenom = inc.NomPrenom; t.ComiteRegional = inc.ComiteRegional; t.Qualification = inc.Qualification; }
        }

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Reconciles categories and series exactly as `SaveAsync` does, without touching other race
    /// fields or officials. Returns null when the race does not exist.
    /// </summary>
    public async Task<Course?> SaveCategoriesSeriesAsync(int courseId, IReadOnlyList<CategorieCourse> categories, IReadOnlyList<SerieCourse> series, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var existing = await db.Courses
            .Include(c => c.Categories)
            .Include(c => c.Series)
            .FirstOrDefaultAsync(c => c.Id == courseId, ct);
        if (existing is null) return null;

        // Catégories
        foreach (var ex in existing.Categories.ToList())
            if (categories.All(i => i.Id != ex.Id)) db.Remove(ex);
        foreach (var inc in categories)
        {
            if (inc.Id == 0) { existing.Categories.Add(new CategorieCourse { Libelle = inc.Libelle, DistanceKm = inc.DistanceKm, NombreDeTours = inc.NombreDeTours, DecalageSecondes = inc.DecalageSecondes }); continue; }
            var t = existing.Categories.First(x => x.Id == inc.Id);
            t.Libelle = inc.Libelle; t.DistanceKm = inc.DistanceKm; t.NombreDeTours = inc.NombreDeTours; t.DecalageSecondes = inc.DecalageSecondes;
        }

        // Séries
        foreach (var ex in existing.Series.ToList())
            if (series.All(i => i.Id != ex.Id)) db.Remove(ex);
        foreach (var inc in series)
        {
            if (inc.Id == 0) { existing.Series.Add(new SerieCourse { Libelle = inc.Libelle, DistanceKm = inc.DistanceKm, NombreDeTours = inc.NombreDeTours, DecalageSecondes = inc.DecalageSecondes }); continue; }
            var t = existing.Series.First(x => x.Id == inc.Id);
            t.Libelle = inc.Libelle; t.DistanceKm = inc.DistanceKm; t.NombreDeTours = inc.NombreDeTours; t.DecalageSecondes = inc.DecalageSecondes;
        }

        await db.SaveChangesAsync(ct);

        // Re-reads untracked after saving so the caller receives the stored lists, including the
        // ids generated for newly added items.
        return await db.Courses
            .AsNoTracking()
            .Include(c => c.Categories)
            .Include(c => c.Series)
            .FirstOrDefaultAsync(c => c.Id == courseId, ct);
    }

    /// <summary>
    /// Updates distance, lap count and time offset of existing categories and series by their own
    /// ids, whatever race they belong to. Labels are not changed.
    /// </summary>
    public async Task SaveGroupesAsync(IReadOnlyList<CategorieCourse> categories, IReadOnlyList<SerieCourse> series, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        foreach (var inc in categories)
        {
            // One query per item; ids with no matching row, including 0, are skipped rather than
            // inserted.
            var c = await db.CategoriesCourse.FirstOrDefaultAsync(x => x.Id == inc.Id, ct);
            if (c is not null) { c.DistanceKm = inc.DistanceKm; c.NombreDeTours = inc.NombreDeTours; c.DecalageSecondes = inc.DecalageSecondes; }
        }
        foreach (var inc in series)
        {
            var s = await db.SeriesCourse.FirstOrDefaultAsync(x => x.Id == inc.Id, ct);
            if (s is not null) { s.DistanceKm = inc.DistanceKm; s.NombreDeTours = inc.NombreDeTours; s.DecalageSecondes = inc.DecalageSecondes; }
        }
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// All clubs, untracked, sorted by name.
    /// </summary>
    public async Task<IReadOnlyList<Club>> GetClubsAsync(CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.Clubs.AsNoTracking().OrderBy(c => c.Nom).ToListAsync(ct);
    }

    /// <summary>
    /// Finds a club by exact name or creates it, then saves and returns it.
    /// </summary>
    public async Task<Club> EnsureClubAsync(string nom, string? codeFFC, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var club = await db.Clubs.FirstOrDefaultAsync(c => c.Nom == nom, ct);
        // A new club takes the given code even when it is null or blank.
        if (club is null)
        {
            club = new Club { Nom = nom, CodeFFC = codeFFC };
            db.Clubs.Add(club);
        }
        else if (!string.IsNullOrWhiteSpace(codeFFC))
        {
            club.CodeFFC = codeFFC;   // enrichit le code FFC
        }
        await db.SaveChangesAsync(ct);
        return club;
    }
}
