/*
 * Reads the regional committees table, untracked and ordered by Id, through a fresh context per
 * call; nothing here writes to it.
 */
using Microsoft.EntityFrameworkCore;
using DrareTo.Application.Comites;
using DrareTo.Domain.Entities;

namespace DrareTo.Infrastructure.Persistence;

/// <summary>Lecture EF Core de la table des comités régionaux (référentiel figé par migration).</summary>
public sealed class EfComiteRegionalRepository : IComiteRegionalRepository
{
    private readonly IDbContextFactory<DrareToDbContext> _factory;

    public EfComiteRegionalRepository(IDbContextFactory<DrareToDbContext> factory) => _factory = factory;

    /// <inheritdoc />
    public async Task<IReadOnlyList<ComiteRegional>> GetAllAsync(CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        // AsNoTracking returns detached entities: editing them changes nothing in the database.
        return await db.ComitesRegionaux.AsNoTracking().OrderBy(c => c.Id).ToListAsync(ct).ConfigureAwait(false);
    }
}
