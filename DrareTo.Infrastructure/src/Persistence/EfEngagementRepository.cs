/*
 * Stores and edits race entries through EF Core. Each method opens its own short-lived context
 * from the factory and disposes it before returning, so no tracked entity outlives a call. Reads
 * use AsNoTracking and return detached entities. Writes load tracked rows, change their fields and
 * save once; the bulk delete instead runs a single SQL statement. Reordering moves entry data
 * between bib slots rather than renumbering bibs, and automatic transponder assignment matches
 * each bib to the transponder table's quick number.
 */
using Microsoft.EntityFrameworkCore;
using DrareTo.Application.Engagements;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;

namespace DrareTo.Infrastructure.Persistence;

/// <summary>Implémentation EF Core du dépôt des engagements.</summary>
public sealed class EfEngagementRepository(IDbContextFactory<DrareToDbContext> factory) : IEngagementRepository
{
    /// <inheritdoc />
    public async Task EnregistrerHeuresDepartAsync(int courseId, IReadOnlyDictionary<int, TimeSpan?> heures, CancellationToken ct = default)
    {
        // An empty map returns before any context is opened, so no query runs.
        if (heures.Count == 0) return;

        await using var db = await factory.CreateDbContextAsync(ct);
        // Filtering on courseId as well means ids from another race, or ids with no row, are
        // skipped without error; a null value clears the departure time.
        var ids = heures.Keys.ToList();
        var engagements = await db.Engagements
            .Where(e => e.CourseId == courseId && ids.Contains(e.Id))
            .ToListAsync(ct);
        foreach (var e in engagements)
        {
            if (heures.TryGetValue(e.Id, out var h)) e.HeureDepart = h;
        }
        await db.SaveChangesAsync(ct);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<Engagement>> GetByCourseAsync(int courseId, CancellationToken ct = default)
    {
        await using var db = await factory.CreateDbContextAsync(ct);
        // Includes the licensee and their club so callers can show names without another query;
        // results come back in bib order.
        return await db.Engagements
            .AsNoTracking()
            .Include(e => e.Licencie).ThenInclude(l => l!.Club)
            .Where(e => e.CourseId == courseId)
            .OrderBy(e => e.Dossard)
            .ToListAsync(ct);
    }

    /// <inheritdoc />
    public async Task<Engagement?> GetAsync(int id, CancellationToken ct = default)
    {
        await using var db = await factory.CreateDbContextAsync(ct);
        return await db.Engagements.AsNoTracking().Include(e => e.Licencie).FirstOrDefaultAsync(e => e.Id == id, ct);
    }

    /// <inheritdoc />
    public async Task<Engagement?> GetDernierParLicencieAsync(int licencieId, CancellationToken ct = default)
    {
        await using var db = await factory.CreateDbContextAsync(ct);
        // Le plus récent : id le plus élevé = engagement le plus recent.
        return await db.Engagements
            .AsNoTracking()
            .Where(e => e.LicencieId == licencieId)
            .OrderByDescending(e => e.Id)
            .FirstOrDefaultAsync(ct);
    }

    /// <inheritdoc />
    public async Task<int> NextDossardAsync(int courseId, CancellationToken ct = default)
    {
        await using var db = await factory.CreateDbContextAsync(ct);
        // The cast to int? makes MaxAsync yield null on a race with no entries instead of
        // throwing, so the first bib is 1; bibs 3 and 7 give 8, and gaps are never reused.
        var max = await db.Engagements.Where(e => e.CourseId == courseId).Select(e => (int?)e.Dossard).MaxAsync(ct);
        return (max ?? 0) + 1;
    }

    /// <inheritdoc />
    public async Task<bool> DossardExistsAsync(int courseId, int dossard, int? exceptId = null, CancellationToken ct = default)
    {
        await using var db = await factory.CreateDbContextAsync(ct);
        // exceptId lets an edit check a bib against the other entries while ignoring the entry
        // being edited.
        return await db.Engagements.AnyAsync(e => e.CourseId == courseId && e.Dossard == dossard && (exceptId == null || e.Id != exceptId), ct);
    }

    /// <inheritdoc />
    public async Task<Engagement> AddAsync(Engagement engagement, CancellationToken ct = default)
    {
        await using var db = await factory.CreateDbContextAsync(ct);
        db.Engagements.Add(engagement);
        // SaveChanges fills the generated key on this same instance, which is why it is returned.
        await db.SaveChangesAsync(ct);
        return engagement;
    }

    /// <inheritdoc />
    public async Task UpdateAsync(Engagement engagement, CancellationToken ct = default)
    {
        await using var db = await factory.CreateDbContextAsync(ct);
        // Only the fields below are copied; CourseId and HeureDepart keep their stored values, and
        // a missing row is ignored silently.
        var e = await db.Engagements.FirstOrDefaultAsync(x => x.Id == engagement.Id, ct);
        if (e is null) return;
        e.LicencieId = engagement.LicencieId;
        e.Dossard = engagement.Dossard;
        e.NumeroTranspondeur = engagement.NumeroTranspondeur;
        e.Categorie = engagement.Categorie;
        e.Serie = engagement.Serie;
        e.Montant = engagement.Montant;
        e.Paye = engagement.Paye;
        e.Internet = engagement.Internet;
        e.Statut = engagement.Statut;
        await db.SaveChangesAsync(ct);
    }

    /// <inheritdoc />
    public async Task DeleteAsync(int id, CancellationToken ct = default)
    {
        await using var db = await factory.CreateDbContextAsync(ct);
        var e = await db.Engagements.FindAsync([id], ct);
        if (e is null) return;
        db.Engagements.Remove(e);
        await db.SaveChangesAsync(ct);
    }

    /// <inheritdoc />
    public async Task<int> DeleteAllByCourseAsync(int courseId, CancellationToken ct = default)
    {
        await using var db = await factory.CreateDbContextAsync(ct);
        // ExecuteDeleteAsync issues one DELETE without loading or tracking rows and returns the
        // number removed.
        return await db.Engagements.Where(e => e.CourseId == courseId).ExecuteDeleteAsync(ct);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<int>> DeplacerAsync(int courseId, IReadOnlyList<int> engagementIds, int delta, CancellationToken ct = default)
    {
        await using var db = await factory.CreateDbContextAsync(ct);
        // Rows are sorted by bib, so index i is the slot whose bib is all[i].Dossard; only the
        // data moves between slots.
        var all = await db.Engagements.Where(e => e.CourseId == courseId).OrderBy(e => e.Dossard).ToListAsync(ct);
        // Nothing is saved when there is no row, no selection or no shift.
        if (all.Count == 0 || engagementIds.Count == 0 || delta == 0) return [];

        var selectedIds = new HashSet<int>(engagementIds);
        // Each payload carries everything that travels with a runner; Id, CourseId, Dossard and
        // HeureDepart stay with the slot.
        var payloads = all.Select(Payload).ToList();
        var selected = new bool[all.Count];
        for (var i = 0; i < all.Count; i++) selected[i] = selectedIds.Contains(all[i].Id);

        // Each pass shifts every movable selected entry by one slot; a negative delta moves toward
        // lower bibs.
        var pas = Math.Abs(delta);
        var vers_haut = delta < 0;
        for (var p = 0; p < pas; p++)
        {
            if (vers_haut)
            {
                // The low-to-high scan lets a contiguous block move as a unit: with slots
                // [a,b,c,d] and b,c selected, one pass gives [b,c,a,d]. A selected entry already
                // in the first slot cannot move, so entries behind it stay put as well.
                for (var i = 1; i < payloads.Count; i++)
                    if (selected[i] && !selected[i - 1])
                    {
                        (payloads[i - 1], payloads[i]) = (payloads[i], payloads[i - 1]);
                        selected[i - 1] = true;
                        selected[i] = false;
                    }
            }
            else
            {
                // The mirror image scans from the high end so a block moves down together and
                // stops at the last slot.
                for (var i = payloads.Count - 2; i >= 0; i--)
                    if (selected[i] && !selected[i + 1])
                    {
                        (payloads[i + 1], payloads[i]) = (payloads[i], payloads[i + 1]);
                        selected[i + 1] = true;
                        selected[i] = false;
                    }
            }
        }

        // Payloads are written back into the rows in slot order, so a row id no longer names the
        // same runner after the move.
        for (var i = 0; i < all.Count; i++) Appliquer(all[i], payloads[i]);
        await db.SaveChangesAsync(ct);

        var deplaces = new List<int>();
        // The returned list holds the new bibs of the moved entries, since their ids no longer
        // follow them.
        for (var i = 0; i < all.Count; i++) if (selected[i]) deplaces.Add(all[i].Dossard);
        return deplaces;
    }

    /// <summary>
    /// Captures the fields that follow a runner from slot to slot; Appliquer writes the same fields
    /// back.
    /// </summary>
    private static EngagementPayload Payload(Engagement e) => new(
        e.LicencieId, e.NumeroTranspondeur, e.Categorie, e.Serie, e.Montant, e.Paye, e.Internet, e.Statut);

    private static void Appliquer(Engagement e, EngagementPayload p)
    {
        e.LicencieId = p.LicencieId;
        e.NumeroTranspondeur = p.NumeroTranspondeur;
        e.Categorie = p.Categorie;
        e.Serie = p.Serie;
        e.Montant = p.Montant;
        e.Paye = p.Paye;
        e.Internet = p.Internet;
        e.Statut = p.Statut;
    }

    private sealed record EngagementPayload(
        int LicencieId, string? NumeroTranspondeur, string? Categorie, string? Serie,
        decimal? Montant, bool Paye, bool Internet, StatutCoureur Statut);

    /// <inheritdoc />
    public async Task SetStatutAsync(int engagementId, StatutCoureur statut, CancellationToken ct = default)
    {
        await using var db = await factory.CreateDbContextAsync(ct);
        // A missing entry is ignored without error.
        var e = await db.Engagements.FirstOrDefaultAsync(x => x.Id == engagementId, ct);
        if (e is null) return;
        e.Statut = statut;
        await db.SaveChangesAsync(ct);
    }

    /// <inheritdoc />
    public async Task SetPartantsAsync(int courseId, IReadOnlyCollection<int> partantIds, CancellationToken ct = default)
    {
        await using var db = await factory.CreateDbContextAsync(ct);
        // Any id left out of partantIds is reset to NonPartant, so this call replaces the whole
        // set of starters for the race.
        var set = partantIds as HashSet<int> ?? new HashSet<int>(partantIds);
        var engagements = await db.Engagements.Where(e => e.CourseId == courseId).ToListAsync(ct);
        foreach (var e in engagements)
            e.Statut = set.Contains(e.Id) ? StatutCoureur.EnCourse : StatutCoureur.NonPartant;
        await db.SaveChangesAsync(ct);
    }

    /// <inheritdoc />
    public async Task<int> AttribuerTranspondeursAutoAsync(int courseId, CancellationToken ct = default)
    {
        await using var db = await factory.CreateDbContextAsync(ct);
        var engagements = await db.Engagements.Where(e => e.CourseId == courseId).ToListAsync(ct);

        // Chaine auto : un transpondeur par dossard. On prend, pour chaque NumeroRapide (= dossard), le premier
        // transpondeur par ordre de numéro ; les dossards sans chaine correspondante n'ont plus de transpondeur.
        var chaine = (await db.Transpondeurs.AsNoTracking().ToListAsync(ct))
            .Where(t => t.NumeroRapide is > 0)
            .OrderBy(t => t.Numero, StringComparer.OrdinalIgnoreCase)
            .GroupBy(t => t.NumeroRapide!.Value)
            .ToDictionary(g => g.Key, g => g.First().Numero);

        int modifies = 0;
        foreach (var e in engagements)
        {
            // Bibs with no matching transponder get null, clearing any earlier value.
            string? nouveau = chaine.TryGetValue(e.Dossard, out var num) ? num : null;
            // Only entries whose number actually changes are counted, so the result is 0 when the
            // assignment was already up to date.
            if (e.NumeroTranspondeur != nouveau)
            {
                e.NumeroTranspondeur = nouveau;
                modifies++;
            }
        }
        await db.SaveChangesAsync(ct);
        return modifies;
    }
}
