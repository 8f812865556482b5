/*
 * Stores price grids together with their tiers, each tier pairing a Place with a Montant, using a
 * separate context from the factory for each call. Reads are untracked and return tiers sorted by
 * Place. SaveAsync reconciles the incoming tier list against the stored one by tier Id.
 */
using Microsoft.EntityFrameworkCore;
using DrareTo.Application.Courses;
using DrareTo.Domain.Entities;

namespace DrareTo.Infrastructure.Persistence;

/// <summary>Implémentation EF Core de <see cref="IGrilleDePrixRepository"/>.</summary>
public sealed class EfGrilleDePrixRepository : IGrilleDePrixRepository
{
    private readonly IDbContextFactory<DrareToDbContext> _factory;

    public EfGrilleDePrixRepository(IDbContextFactory<DrareToDbContext> factory) => _factory = factory;

    public async Task<IReadOnlyList<GrilleDePrix>> GetAllAsync(CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.GrillesDePrix
            .AsNoTracking()
            .Include(g => g.Prix.OrderBy(p => p.Place))
            .OrderBy(g => g.Nom)
            .ToListAsync(ct);
    }

    public async Task<GrilleDePrix?> GetAsync(int id, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.GrillesDePrix
            .AsNoTracking()
            .Include(g => g.Prix.OrderBy(p => p.Place))
            .FirstOrDefaultAsync(g => g.Id == id, ct);
    }

    /// <summary>Insère (Id == 0) ou met à jour la grille — les paliers absents de
    /// l'entrée sont supprimés (upsert complet).</summary>
    public async Task<int> SaveAsync(GrilleDePrix grille, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        // A new grid is added with its whole tier graph, and the Id produced on insert is
        // returned.
        if (grille.Id == 0)
        {
            db.GrillesDePrix.Add(grille);
            await db.SaveChangesAsync(ct);
            return grille.Id;
        }

        // Tiers are loaded and tracked so that the removals and updates below act on stored rows;
        // an unknown grid throws instead of being created.
        var existing = await db.GrillesDePrix.Include(g => g.Prix)
                          .FirstOrDefaultAsync(g => g.Id == grille.Id, ct)
                      ?? throw new InvalidOperationException($"Grille {grille.Id} introuvable.");

        existing.Nom = grille.Nom;

        // Supprime les paliers retirés.
        foreach (var ex in existing.Prix.ToList())
        {
            // The loop walks a ToList copy of the tiers. Example: stored tiers 1, 2 and 3 with
            // incoming tiers 1, 3 and one with Id 0 delete tier 2, update tiers 1 and 3, and add
            // the new tier.
            if (grille.Prix.All(p => p.Id != ex.Id))
            {
                db.Remove(ex);
            }
        }

        // Met à jour / ajoute les paliers entrants.
        foreach (var inc in grille.Prix)
        {
            if (inc.Id == 0)
            {
                // A new PrixGrille is built from Place and Montant only, so the incoming object
                // itself is never attached.
                existing.Prix.Add(new PrixGrille { Place = inc.Place, Montant = inc.Montant });
            }
            else
            {
                // First throws if an incoming non-zero Id is not one of this grid's stored tiers.
                var ex = existing.Prix.First(p => p.Id == inc.Id);
                ex.Place = inc.Place;
                ex.Montant = inc.Montant;
            }
        }

        await db.SaveChangesAsync(ct);
        return existing.Id;
    }

    /// <summary>Supprime la grille et ses paliers (cascade).</summary>
    public async Task DeleteAsync(int id, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // FindAsync looks up the grid by primary key; an unknown id means nothing is removed and
        // nothing is saved.
        var g = await db.GrillesDePrix.FindAsync(new object[] { id }, ct);
        if (g is not null)
        {
            db.GrillesDePrix.Remove(g);
            await db.SaveChangesAsync(ct);
        }
    }
}
