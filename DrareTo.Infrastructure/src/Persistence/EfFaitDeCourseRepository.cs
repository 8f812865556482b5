/*
 * Reads, upserts and deletes race facts, opening a fresh context from the factory for each call
 * and disposing it at the end, so no tracked state survives between calls. Reads are untracked,
 * while updates first load the stored row into that short-lived context.
 */
using Microsoft.EntityFrameworkCore;
using DrareTo.Application.Courses;
using DrareTo.Domain.Entities;

namespace DrareTo.Infrastructure.Persistence;

/// <summary>Implémentation EF Core de <see cref="IFaitDeCourseRepository"/>.</summary>
public sealed class EfFaitDeCourseRepository : IFaitDeCourseRepository
{
    private readonly IDbContextFactory<DrareToDbContext> _factory;

    public EfFaitDeCourseRepository(IDbContextFactory<DrareToDbContext> factory) => _factory = factory;

    /// <summary>Faits d'une course (triés par id), slices courant et passés.</summary>
    public async Task<IReadOnlyList<FaitDeCourse>> GetByCourseAsync(int courseId, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.FaitsDeCourse.AsNoTracking()
            .Where(f => f.CourseId == courseId)
            .OrderBy(f => f.Id)
            .ToListAsync(ct);
    }

    /// <summary>Insère (Id == 0) ou met à jour le fait et le retourne.</summary>
    public async Task<FaitDeCourse> SaveAsync(FaitDeCourse fait, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // An Id of 0 marks a new fact; any key produced on insert is set on this same instance,
        // which is the object returned.
        if (fait.Id == 0)
        {
            db.FaitsDeCourse.Add(fait);
        }
        else
        {
            var e = await db.FaitsDeCourse.FirstOrDefaultAsync(f => f.Id == fait.Id, ct);
            // A non-zero Id with no stored row is inserted with that Id rather than rejected.
            if (e is null)
            {
                db.FaitsDeCourse.Add(fait);
            }
            else
            {
                // Values are copied onto the tracked row so that change tracking writes only what
                // differs; CourseId is not copied, so an update keeps the stored course.
                e.EstCoureur = fait.EstCoureur;
                e.Dossard = fait.Dossard;
                e.EngagementId = fait.EngagementId;
                e.NomPrenom = fait.NomPrenom;
                e.Equipe = fait.Equipe;
                e.UciId = fait.UciId;
                e.Penalite = fait.Penalite;
                e.Fait = fait.Fait;
            }
        }

        await db.SaveChangesAsync(ct);
        return fait;
    }

    /// <summary>Supprime un fait par id (no-op si absent).</summary>
    public async Task DeleteAsync(int id, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Issues one set-based delete without loading the row, so an unknown id simply deletes
        // nothing.
        await db.FaitsDeCourse.Where(f => f.Id == id).ExecuteDeleteAsync(ct);
    }
}
