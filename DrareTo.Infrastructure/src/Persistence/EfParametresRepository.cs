using Microsoft.EntityFrameworkCore;
using DrareTo.Application.Parametres;
using DrareTo.Domain.Entities;

namespace DrareTo.Infrastructure.Persistence;

/// <summary>
/// Persistance des <see cref="Parametres"/> via EF Core — SQLite (exe Windows).
/// Une ligne unique (<c>Id = 1</c>) est créée au premier accès si elle manque,
/// pour éviter une erreur vide tant que l'utilisateur n'a rien saisi.
/// </summary>
public sealed class EfParametresRepository : IParametresRepository
{
    private readonly IDbContextFactory<DrareToDbContext> _factory;

    public EfParametresRepository(IDbContextFactory<DrareToDbContext> factory)
    {
        _factory = factory;
    }

    /// <inheritdoc />
    public async Task<Parametres> GetAsync(CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        // Reads the first row whatever its Id; AsNoTracking means the returned object is not tied
        // to this context.
        var p = await db.Parametres.AsNoTracking().FirstOrDefaultAsync(ct).ConfigureAwait(false);
        if (p is null)
        {
            // Id is forced to 1 so SaveAsync, which always targets Id 1, finds this row again.
            p = new Parametres { Id = 1 };
            db.Parametres.Add(p);
            await db.SaveChangesAsync(ct).ConfigureAwait(false);
        }
        return p;
    }

    /// <inheritdoc />
    public async Task SaveAsync(Parametres parametres, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        // Forcing Id = 1 keeps a single settings row whatever Id the caller set.
        parametres.Id = 1;
        var existe = await db.Parametres.AnyAsync(p => p.Id == 1, ct).ConfigureAwait(false);
        if (existe)
        {
            // Update marks every column as modified, so each property of the given object
            // overwrites the stored row.
            db.Parametres.Update(parametres);
        }
        else
        {
            db.Parametres.Add(parametres);
        }
        await db.SaveChangesAsync(ct).ConfigureAwait(false);
    }
}
