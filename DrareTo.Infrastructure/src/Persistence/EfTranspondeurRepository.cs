/*
 * Reads and writes the transponder list through Entity Framework Core, each call on its own
 * context from the factory. Single saves insert or update one row, while SaveAllAsync makes the
 * whole table match a submitted list in one SaveChangesAsync.
 */
using Microsoft.EntityFrameworkCore;
using DrareTo.Application.Transpondeurs;
using DrareTo.Domain.Entities;

namespace DrareTo.Infrastructure.Persistence;

public sealed class EfTranspondeurRepository : ITranspondeurRepository
{
    private readonly IDbContextFactory<DrareToDbContext> _factory;

    public EfTranspondeurRepository(IDbContextFactory<DrareToDbContext> factory)
        => _factory = factory;

    public async Task<IReadOnlyList<Transpondeur>> GetAllAsync(CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.Transpondeurs.AsNoTracking()
            .OrderBy(t => t.NumeroRapide).ThenBy(t => t.Numero)
            .ToListAsync(ct);
    }

    /// <summary>
    /// An Id of 0 marks a new transponder. It is inserted with a trimmed number, and its
    /// database-generated Id is returned once SaveChangesAsync has run.
    /// </summary>
    public async Task<int> SaveAsync(Transpondeur transpondeur, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        if (transpondeur.Id == 0)
        {
            var nouveau = new Transpondeur
            {
                Numero = transpondeur.Numero.Trim(),
                NumeroRapide = transpondeur.NumeroRapide,
                Disponible = transpondeur.Disponible
            };
            db.Transpondeurs.Add(nouveau);
            await db.SaveChangesAsync(ct);
            return nouveau.Id;
        }

        var existant = await db.Transpondeurs.FindAsync([transpondeur.Id], ct);
        // An unknown nonzero Id writes nothing and returns the Id it was given.
        if (existant is null) return transpondeur.Id;
        existant.Numero = transpondeur.Numero.Trim();
        existant.NumeroRapide = transpondeur.NumeroRapide;
        // On ne touche pas au champ Disponible.
        await db.SaveChangesAsync(ct);
        return existant.Id;
    }

    public async Task DeleteAsync(int id, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        await db.Transpondeurs.Where(t => t.Id == id).ExecuteDeleteAsync(ct);
    }

    public async Task SaveAllAsync(IReadOnlyList<Transpondeur> transpondeurs, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var existants = await db.Transpondeurs.ToListAsync(ct);

        // Every stored row whose Id is missing from the list is removed, so an empty list clears
        // the table.
        foreach (var ex in existants)
            if (transpondeurs.All(t => t.Id != ex.Id))
                db.Transpondeurs.Remove(ex);

        foreach (var inc in transpondeurs)
        {
            // Entries with a blank number are neither added nor updated. One with a nonzero Id
            // still counts as present in the removal pass above, so its row is kept unchanged.
            if (string.IsNullOrWhiteSpace(inc.Numero)) continue;
            if (inc.Id == 0)
                db.Transpondeurs.Add(new Transpondeur
                {
                    Numero = inc.Numero.Trim(),
                    NumeroRapide = inc.NumeroRapide
                });
            else
            {
                // Every nonzero incoming Id must exist among the loaded rows, otherwise First
                // throws and nothing is saved.
                var t = existants.First(x => x.Id == inc.Id);
                t.Numero = inc.Numero.Trim();
                t.NumeroRapide = inc.NumeroRapide;
            }
        }

        await db.SaveChangesAsync(ct);
    }
}
