/*
 * Persists the reference tables (categories, series, price grids and prices) that a federal sync
 * fills, alongside rows created locally. Sync batches go through UpsertAsync, which loads the
 * whole table by Id, copies fields onto matching rows or adds new ones, and saves once. Local
 * saves give new rows ids above LocalBase, and local edits and deletes only ever touch rows
 * flagged EstLocal. Each method opens and disposes its own context, so no tracked entities carry
 * over between calls.
 */
using Microsoft.EntityFrameworkCore;
using DrareTo.Application.Sync;
using DrareTo.Domain.Entities;

namespace DrareTo.Infrastructure.Persistence;

/// <summary>
/// Implémentation EF Core du port d'écriture des référentiels alimenté par la sync FFC :
/// upsert idempotent par id fédéral. Métier pur délégué à la couche Application.
/// </summary>
public sealed class EfReferenceRepository : IReferenceRepository
{
    /// <summary>
    /// Every method creates a short-lived context from this factory, so entities returned by one
    /// call are never tracked by another.
    /// </summary>
    private readonly IDbContextFactory<DrareToDbContext> _factory;

    public EfReferenceRepository(IDbContextFactory<DrareToDbContext> factory) => _factory = factory;

    public Task<(int inserees, int misAJour)> UpsertCategoriesAsync(IReadOnlyCollection<CategoriePossible> items,
        CancellationToken ct = default) =>
        this.UpsertAsync(items, db => db.CategoriesPossibles, x => x.Id, (e, n) =>
        {
            // Id and EstLocal are not copied, so a sync never renumbers a row or changes its local
            // flag.
            e.Ordre = n.Ordre;
            e.Nom = n.Nom;
            e.Abrev1 = n.Abrev1;
            e.Abrev2 = n.Abrev2;
            e.Pays = n.Pays;
            e.EstActif = n.EstActif;
        }, ct);

    public Task<(int inserees, int misAJour)> UpsertSeriesAsync(IReadOnlyCollection<SeriePossible> items,
        CancellationToken ct = default) =>
        this.UpsertAsync(items, db => db.SeriesPossibles, x => x.Id, (e, n) =>
        {
            e.Ordre = n.Ordre;
            e.Nom = n.Nom;
            e.Abrev1 = n.Abrev1;
            e.Abrev2 = n.Abrev2;
            e.Pays = n.Pays;
            e.EstActif = n.EstActif;
        }, ct);

    public Task<(int inserees, int misAJour)> UpsertGrillesAsync(IReadOnlyCollection<GrilleDePrixFfc> items,
        CancellationToken ct = default) =>
        this.UpsertAsync(items, db => db.GrillesDePrixFfc, x => x.Id, (e, n) =>
        {
            // Same pattern as the categories: only descriptive fields are overwritten on an
            // existing grid.
            e.Nom = n.Nom;
            e.OrdreClassement = n.OrdreClassement;
            e.NombrePrix = n.NombrePrix;
            e.Pays = n.Pays;
        }, ct);

    public Task<(int inserees, int misAJour)> UpsertPrixAsync(IReadOnlyCollection<PrixFederation> items,
        CancellationToken ct = default) =>
        this.UpsertAsync(items, db => db.PrixFederation, x => x.Id, (e, n) =>
        {
            // GrilleId is copied too, so a sync can move an existing price to a different grid.
            e.GrilleId = n.GrilleId;
            e.Place = n.Place;
            e.Prix = n.Prix;
        }, ct);

    public async Task<IReadOnlyList<CategoriePossible>> GetCategoriesAsync(CancellationToken ct = default)
    {
        await using DrareToDbContext db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        // Results are untracked snapshots; editing them persists nothing unless they are passed
        // back to a Save method.
        return await db.CategoriesPossibles.AsNoTracking()
            .OrderBy(c => c.Ordre).ThenBy(c => c.Nom).ToListAsync(ct).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<SeriePossible>> GetSeriesAsync(CancellationToken ct = default)
    {
        await using DrareToDbContext db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        return await db.SeriesPossibles.AsNoTracking()
            .OrderBy(s => s.Ordre).ThenBy(s => s.Nom).ToListAsync(ct).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<GrilleDePrixFfc>> GetGrillesAsync(CancellationToken ct = default)
    {
        await using DrareToDbContext db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        return await db.GrillesDePrixFfc.AsNoTracking()
            .OrderBy(g => g.OrdreClassement).ThenBy(g => g.Nom).ToListAsync(ct).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<PrixFederation>> GetPrixAsync(CancellationToken ct = default)
    {
        await using DrareToDbContext db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        // No ordering is applied, so callers get the database's own order.
        return await db.PrixFederation.AsNoTracking().ToListAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Base des identifiants locaux : strictement au-dessus des identifiants fédéraux,
    /// donc disjointe — une mise à jour de sync (upsert par Id) ne visera jamais une
    /// ligne purement locale.
    /// </summary>
    private const int LocalBase = 1_000_000;

    /// <summary>Attribue un Id local s'il n'en a pas, sinon ne met à jour que si la ligne est locale.</summary>
    public async Task SaveCategorieLocaleAsync(CategoriePossible c, CancellationToken ct = default)
    {
        await using DrareToDbContext db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        // An Id of 0 marks a new local row; any other Id is treated as an edit of an existing one.
        if (c.Id == 0)
        {
            c.EstLocal = true;
            // The cast to int? makes MaxAsync yield null on an empty range instead of throwing, so
            // the first local id is LocalBase + 1 = 1_000_001; with local ids 1_000_001 and
            // 1_000_003 present, the next is 1_000_004.
            int max = await db.CategoriesPossibles.Where(x => x.Id >= LocalBase)
                .Select(x => (int?)x.Id).MaxAsync(ct).ConfigureAwait(false) ?? LocalBase;
            // The id is written onto the caller's own instance, so the caller sees it after the
            // call returns.
            c.Id = max + 1;
            db.CategoriesPossibles.Add(c);
        }
        else
        {
            CategoriePossible? e = await db.CategoriesPossibles.FindAsync(new object[] { c.Id }, ct).ConfigureAwait(false);
            // An unknown id or a federal row is skipped silently: nothing is saved and no error is
            // raised.
            if (e is null || !e.EstLocal)
                return;
            // EstLocal and Id are left as stored, so an edit cannot turn a local row into a
            // federal one.
            e.Ordre = c.Ordre; e.Nom = c.Nom; e.Abrev1 = c.Abrev1; e.Abrev2 = c.Abrev2;
            e.Pays = c.Pays; e.EstActif = c.EstActif;
        }
        await db.SaveChangesAsync(ct).ConfigureAwait(false);
    }

    public async Task SaveSerieLocaleAsync(SeriePossible s, CancellationToken ct = default)
    {
        await using DrareToDbContext db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        if (s.Id == 0)
        {
            s.EstLocal = true;
            int max = await db.SeriesPossibles.Where(x => x.Id >= LocalBase)
                .Select(x => (int?)x.Id).MaxAsync(ct).ConfigureAwait(false) ?? LocalBase;
            s.Id = max + 1;
            db.SeriesPossibles.Add(s);
        }
        else
        {
            SeriePossible? e = await db.SeriesPossibles.FindAsync(new object[] { s.Id }, ct).ConfigureAwait(false);
            if (e is null || !e.EstLocal)
                return;
            e.Ordre = s.Ordre; e.Nom = s.Nom; e.Abrev1 = s.Abrev1; e.Abrev2 = s.Abrev2;
            e.Pays = s.Pays; e.EstActif = s.EstActif;
        }
        await db.SaveChangesAsync(ct).ConfigureAwait(false);
    }

    public async Task SaveGrilleLocaleAsync(GrilleDePrixFfc g, CancellationToken ct = default)
    {
        await using DrareToDbContext db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        // Same id scheme as categories, computed over grids only, so each table has its own local
        // sequence.
        if (g.Id == 0)
        {
            g.EstLocal = true;
            int max = await db.GrillesDePrixFfc.Where(x => x.Id >= LocalBase)
                .Select(x => (int?)x.Id).MaxAsync(ct).ConfigureAwait(false) ?? LocalBase;
            g.Id = max + 1;
            db.GrillesDePrixFfc.Add(g);
        }
        else
        {
            GrilleDePrixFfc? e = await db.GrillesDePrixFfc.FindAsync(new object[] { g.Id }, ct).ConfigureAwait(false);
            // Federal grids stay read-only here; only rows created through this path can be
            // edited.
            if (e is null || !e.EstLocal)
                return;
            e.Nom = g.Nom; e.OrdreClassement = g.OrdreClassement;
            e.NombrePrix = g.NombrePrix; e.Pays = g.Pays;
        }
        await db.SaveChangesAsync(ct).ConfigureAwait(false);
    }

    public async Task DeleteGrilleLocaleAsync(int id, CancellationToken ct = default)
    {
        await using DrareToDbContext db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        // Les prix locaux de la grille disparaissent avec elle.
        await db.PrixFederation.Where(p => p.GrilleId == id && p.EstLocal)
            .ExecuteDeleteAsync(ct).ConfigureAwait(false);
        // Prices are removed first; federal prices still pointing at this grid are kept.
        // ExecuteDeleteAsync runs straight in the database, so no SaveChangesAsync is needed.
        await db.GrillesDePrixFfc.Where(x => x.Id == id && x.EstLocal)
            .ExecuteDeleteAsync(ct).ConfigureAwait(false);
    }

    public async Task SavePrixLocalAsync(PrixFederation p, CancellationToken ct = default)
    {
        await using DrareToDbContext db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        // Local price ids come from the price table's own range above LocalBase.
        if (p.Id == 0)
        {
            p.EstLocal = true;
            int max = await db.PrixFederation.Where(x => x.Id >= LocalBase)
                .Select(x => (int?)x.Id).MaxAsync(ct).ConfigureAwait(false) ?? LocalBase;
            p.Id = max + 1;
            db.PrixFederation.Add(p);
        }
        else
        {
            // As for the other tables, a missing or federal price makes the call a silent no-op.
            PrixFederation? e = await db.PrixFederation.FindAsync(new object[] { p.Id }, ct).ConfigureAwait(false);
            if (e is null || !e.EstLocal)
                return;
            e.GrilleId = p.GrilleId; e.Place = p.Place; e.Prix = p.Prix;
        }
        await db.SaveChangesAsync(ct).ConfigureAwait(false);
    }

    public async Task DeletePrixLocalAsync(int id, CancellationToken ct = default)
    {
        await using DrareToDbContext db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        // A federal or unknown id matches no row, so nothing is deleted and no error is raised.
        await db.PrixFederation.Where(x => x.Id == id && x.EstLocal)
            .ExecuteDeleteAsync(ct).ConfigureAwait(false);
    }

    public async Task DeleteCategorieLocaleAsync(int id, CancellationToken ct = default)
    {
        await using DrareToDbContext db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        // Local categories only; unlike DeleteGrilleLocaleAsync, no dependent rows are removed
        // first.
        await db.CategoriesPossibles.Where(x => x.Id == id && x.EstLocal)
            .ExecuteDeleteAsync(ct).ConfigureAwait(false);
    }

    public async Task DeleteSerieLocaleAsync(int id, CancellationToken ct = default)
    {
        await using DrareToDbContext db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        // Local series only, with the same silent no-op for federal or unknown ids.
        await db.SeriesPossibles.Where(x => x.Id == id && x.EstLocal)
            .ExecuteDeleteAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns (added, updated). set picks the table, key reads the Id, and copy writes the
    /// incoming item's fields onto the tracked row.
    /// </summary>
    private async Task<(int Ajoutes, int Majs)> UpsertAsync<T>(IReadOnlyCollection<T> items,
        Func<DrareToDbContext, DbSet<T>> set, Func<T, int> key, Action<T, T> copy, CancellationToken ct)
        where T : class
    {
        await using DrareToDbContext db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        DbSet<T> dbset = set(db);
        // The whole table is loaded and tracked, so updates need no extra queries and copy's
        // changes are picked up by SaveChangesAsync.
        Dictionary<int, T> existants = await dbset.ToDictionaryAsync(key, ct).ConfigureAwait(false);
        int ajoutes = 0, majs = 0;
        foreach (T n in items)
        {
            // Rows in the table but missing from items are left untouched, never deleted. Local
            // rows sit above LocalBase and so cannot match a federal id.
            if (existants.TryGetValue(key(n), out T? e))
            {
                copy(e, n);
                // Every match counts as an update even if no field changed; 10 items with 7
                // already stored give (3, 7).
                majs++;
            }
            else
            {
                // Ids in items are expected to be distinct: a new id appearing twice would be
                // added twice, which EF Core rejects as a tracking conflict.
                dbset.Add(n);
                ajoutes++;
            }
        }
        // One save covers all inserts and updates; a cancellation before this point writes
        // nothing.
        await db.SaveChangesAsync(ct).ConfigureAwait(false);
        return (ajoutes, majs);
    }
}
