/*
 * Stores, re-ranks and deletes the per-entry results of one race through Entity Framework Core.
 * Each method opens its own short-lived context from the factory, so calls share no tracked state.
 * Reads skip change tracking. Updates load tracked rows, edit them in memory and commit with one
 * SaveChangesAsync. Deletions run as one set-based DELETE through ExecuteDeleteAsync, without
 * loading any rows.
 */
using Microsoft.EntityFrameworkCore;
using DrareTo.Application.Classements;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;

namespace DrareTo.Infrastructure.Persistence;

public sealed class EfResultatEtapeRepository : IResultatEtapeRepository
{
    private readonly IDbContextFactory<DrareToDbContext> _factory;

    public EfResultatEtapeRepository(IDbContextFactory<DrareToDbContext> factory) => _factory = factory;

    /// <summary>
    /// Loads the race's results together with each entry's licensee and that licensee's club,
    /// sorted by scratch rank.
    /// </summary>
    public async Task<IReadOnlyList<ResultatEtape>> GetByCourseAsync(int courseId,
        CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.ResultatsEtapes.AsNoTracking()
            .Include(r => r.Engagement)
                .ThenInclude(e => e.Licencie)
                .ThenInclude(l => l.Club)
            .Where(r => r.CourseId == courseId)
            .OrderBy(r => r.RangScratch)
            .ToListAsync(ct);
    }

    public async Task UpsertAsync(int courseId, int engagementId, StatutCoureur statut,
        TimeSpan? temps, int? rangScratch, int toursDeRetard, int nombreDeTours = 0,
        CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var ex = await db.ResultatsEtapes.FirstOrDefaultAsync(r =>
            r.CourseId == courseId && r.EngagementId == engagementId, ct);
        // A result is matched on the race and entry ids. With no match a new row is added.
        // Otherwise every field of the first match is overwritten, including null time or rank.
        if (ex is null)
        {
            db.ResultatsEtapes.Add(new ResultatEtape
            {
                CourseId = courseId, EngagementId = engagementId,
                Statut = statut, Temps = temps, RangScratch = rangScratch,
                ToursDeRetard = toursDeRetard, NombreDeTours = nombreDeTours
            });
        }
        else
        {
            ex.Statut = statut; ex.Temps = temps; ex.RangScratch = rangScratch;
            ex.ToursDeRetard = toursDeRetard; ex.NombreDeTours = nombreDeTours;
        }

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Adds the same offset to every recorded time of the race and returns how many rows changed.
    /// Rows with a null time are left out. For example, an offset of 00:00:15 turns 01:02:30 into
    /// 01:02:45, and a negative offset moves times back.
    /// </summary>
    public async Task<int> DecalerTempsAsync(int courseId, TimeSpan decalage,
        CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var coureurs = await db.ResultatsEtapes
            .Where(r => r.CourseId == courseId && r.Temps != null).ToListAsync(ct);
        if (coureurs.Count == 0) return 0;
        foreach (var r in coureurs) r.Temps = r.Temps!.Value + decalage;
        await db.SaveChangesAsync(ct);
        return coureurs.Count;
    }

    public async Task RenumeroterAsync(int courseId, IReadOnlyList<int> engagementIdsDansLordre,
        CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var resultats = await db.ResultatsEtapes.Where(r => r.CourseId == courseId).ToListAsync(ct);
        var rang = new Dictionary<int, int>();
        // Position i in the list becomes rank i + 1, so ids [12, 7, 30] get ranks 1, 2 and 3. If
        // an id appears twice, its later position wins.
        for (var i = 0; i < engagementIdsDansLordre.Count; i++)
            rang[engagementIdsDansLordre[i]] = i + 1;
        // Results whose entry is missing from the list keep their current rank, and listed ids
        // without a result are ignored.
        foreach (var r in resultats)
            if (rang.TryGetValue(r.EngagementId, out var x)) r.RangScratch = x;
        await db.SaveChangesAsync(ct);
    }

    public async Task DeleteAsync(int courseId, int engagementId, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        await db.ResultatsEtapes
            .Where(r => r.CourseId == courseId && r.EngagementId == engagementId)
            .ExecuteDeleteAsync(ct);
    }

    /// <summary>
    /// Keeps results with status NonPartant and deletes the race's other results.
    /// </summary>
    public async Task SupprimerClassesAsync(int courseId, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        await db.ResultatsEtapes
            .Where(r => r.CourseId == courseId
                        && r.Statut != StatutCoureur.NonPartant)
            .ExecuteDeleteAsync(ct);
    }

    public async Task SupprimerToutAsync(int courseId, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        await db.ResultatsEtapes.Where(r => r.CourseId == courseId).ExecuteDeleteAsync(ct);
    }
}
