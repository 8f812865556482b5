/*
 * Reads and writes licencie rows through a context factory: each method opens its own short-lived
 * DrareToDbContext, so no tracked state survives between calls and returned entities are detached.
 * Searches and exact lookups feed the application layer, while the ASynchroniser flag drives an
 * outgoing sync cycle: AmorcerEnvoiInitialAsync flags rows, GetASynchroniserAsync reads them in
 * batches, and MarquerSynchronisesAsync clears the flag for the UCI ids that were sent.
 * IntegrerDepuisCentralAsync brings in licencies from the central source, matching existing rows
 * by UCI id and then by licence number, and creating missing clubs on the way.
 */
using Microsoft.EntityFrameworkCore;
using DrareTo.Application;
using DrareTo.Application.Licencies;
using DrareTo.Domain.Entities;

namespace DrareTo.Infrastructure.Persistence;

/// <summary>
/// Persistance des <see cref="Licencie"/> via Entity Framework Core — Sqlite
/// (exe Windows). Une <see cref="DrareToDbContext"/> est créée par appel puis disposée.
/// </summary>
public sealed class EfLicencieRepository : ILicencieRepository
{
    /// <summary>
    /// Only the factory is kept, because every method creates and disposes its own context.
    /// </summary>
    private readonly IDbContextFactory<DrareToDbContext> _factory;

    public EfLicencieRepository(IDbContextFactory<DrareToDbContext> factory)
    {
        _factory = factory;
    }

    /// <inheritdoc />
    public async Task<Licencie?> GetAsync(int id, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // FindAsync tracks the entity, but the context is disposed on return, so callers get a
        // detached object whose changes only persist through UpdateAsync.
        return await db.Licencies.FindAsync([id], ct);
    }

    /// <inheritdoc />
    public async Task<Licencie?> GetByNumeroAsync(string numeroLicence, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.Licencies.AsNoTracking()
            .FirstOrDefaultAsync(l => l.NumeroLicence == numeroLicence, ct);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<Licencie>> SearchAsync(string terme, int max = 50, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        // A null or blank term becomes empty, and the filter below is then skipped, so the call
        // lists every licencie up to max.
        terme = (terme ?? string.Empty).Trim();
        IQueryable<Licencie> q = db.Licencies.AsNoTracking().Include(l => l.Club);

        if (terme.Length > 0)
            q = q.Where(l => l.Nom.Contains(terme)
                          || l.Prenom.Contains(terme)
                          || l.NumeroLicence.Contains(terme)
                          || (l.UciId != null && l.UciId.Contains(terme)));

        // The sort on Nom then Prenom gives stable results before Take; a max of 0 yields an empty
        // list.
        return await q.OrderBy(l => l.Nom).ThenBy(l => l.Prenom).Take(max).ToListAsync(ct);
    }

    /// <inheritdoc />
    public async Task<Licencie> AddAsync(Licencie licencie, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        db.Licencies.Add(licencie);
        await db.SaveChangesAsync(ct);
        // After SaveChangesAsync the store-generated Id is set on the same instance, so callers
        // can read it from the returned object.
        return licencie;
    }

    /// <inheritdoc />
    public async Task UpdateAsync(Licencie licencie, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        var persisted = await db.Licencies.FindAsync([licencie.Id], ct);
        // An unknown Id is ignored without error.
        if (persisted is null) return;

        // Only these eight fields are copied; other columns, such as Nationalite and
        // ASynchroniser, keep their stored values.
        persisted.NumeroLicence = licencie.NumeroLicence;
        persisted.Nom = licencie.Nom;
        persisted.Prenom = licencie.Prenom;
        persisted.DateNaissance = licencie.DateNaissance;
        persisted.Sexe = licencie.Sexe;
        persisted.UciId = licencie.UciId;
        persisted.Categorie = licencie.Categorie;
        persisted.ClubId = licencie.ClubId;

        await db.SaveChangesAsync(ct);
    }

    /// <inheritdoc />
    public async Task<Licencie?> GetByUciOuLicenceAsync(string terme, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        terme = (terme ?? string.Empty).Trim();
        // A blank term returns null without running a query.
        if (terme.Length == 0) return null;
        return await db.Licencies.AsNoTracking().Include(l => l.Club)
            .FirstOrDefaultAsync(l => l.UciId == terme || l.NumeroLicence == terme, ct);
    }

    /// <inheritdoc />
    public async Task<Licencie?> GetByUciIdAsync(string uciId, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        uciId = (uciId ?? string.Empty).Trim();
        if (uciId.Length == 0) return null;
        return await db.Licencies.AsNoTracking().FirstOrDefaultAsync(l => l.UciId == uciId, ct);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<Licencie>> GetASynchroniserAsync(int max = 2000, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Ordering by Id makes each batch of at most max rows follow a stable order; rows without
        // a UCI id are never returned, even when flagged.
        return await db.Licencies.AsNoTracking().Include(l => l.Club)
            .Where(l => l.ASynchroniser && l.UciId != null && l.UciId != "")
            .OrderBy(l => l.Id).Take(max)
            .ToListAsync(ct);
    }

    /// <inheritdoc />
    public async Task MarquerSynchronisesAsync(IReadOnlyList<string> uciIds, CancellationToken ct = default)
    {
        // An empty list returns before a context is created.
        if (uciIds.Count == 0) return;
        await using var db = await _factory.CreateDbContextAsync(ct);
        // ExecuteUpdateAsync sends one bulk UPDATE straight to the database, bypassing change
        // tracking, so no SaveChangesAsync is needed.
        await db.Licencies.Where(l => l.UciId != null && uciIds.Contains(l.UciId))
            .ExecuteUpdateAsync(m => m.SetProperty(l => l.ASynchroniser, false), ct);
    }

    /// <inheritdoc />
    public async Task<int> AmorcerEnvoiInitialAsync(CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Flags every licencie with a non-empty UCI id and at least one engagement, and returns
        // the number of rows updated.
        return await db.Licencies
            .Where(l => l.UciId != null && l.UciId != "" && l.Engagements.Any())
            .ExecuteUpdateAsync(m => m.SetProperty(l => l.ASynchroniser, true), ct);
    }

    /// <inheritdoc />
    public async Task<(int crees, int misAJour)> IntegrerDepuisCentralAsync(
        IReadOnlyList<LicencieCentral> licencies, CancellationToken ct = default)
    {
        if (licencies.Count == 0) return (0, 0);
        await using var db = await _factory.CreateDbContextAsync(ct);

        var uciIds = licencies.Select(l => l.UciId).ToList();
        var numeros = licencies.Where(l => !string.IsNullOrWhiteSpace(l.NumeroLicence))
            .Select(l => l.NumeroLicence!).ToList();
        // One query loads every existing row that matches any incoming UCI id or licence number,
        // so the loop below needs no per-licencie lookup.
        var existants = await db.Licencies
            .Where(l => (l.UciId != null && uciIds.Contains(l.UciId)) || numeros.Contains(l.NumeroLicence))
            .ToListAsync(ct);
        var parUci = new Dictionary<string, Licencie>(StringComparer.OrdinalIgnoreCase);
        var parNumero = new Dictionary<string, Licencie>(StringComparer.OrdinalIgnoreCase);
        foreach (var l in existants)
        {
            // TryAdd keeps the first row when two share a key; the dictionaries ignore case, so an
            // incoming "ab12" matches a stored "AB12".
            if (!string.IsNullOrWhiteSpace(l.UciId)) parUci.TryAdd(l.UciId, l);
            if (!string.IsNullOrWhiteSpace(l.NumeroLicence)) parNumero.TryAdd(l.NumeroLicence, l);
        }

        // Mise en cache des clubs présents, pour associer sans une requête par licencié.
        var clubs = new Dictionary<string, Club>(StringComparer.Ordinal);
        // Sorting by Id makes the oldest club win when two names give the same normalised key.
        foreach (var c in await db.Clubs.OrderBy(c => c.Id).ToListAsync(ct))
            clubs.TryAdd(NormalisationTexte.Cle(c.Nom), c);

        var ajoutes = 0;
        var modifies = 0;
        foreach (var central in licencies)
        {
            // Sans identifiant UCI, aucun rapprochement n'est fiable :
            // le licencié serait ajouté et rejoué à chaque synchronisation.
            if (string.IsNullOrWhiteSpace(central.UciId)) continue;

            // L'identifiant UCI prime ; à défaut, le rapprochement se fait par numéro de licence.
            var cible = (parUci.TryGetValue(central.UciId, out var parIdUci) ? parIdUci : null)
                     ?? (central.NumeroLicence is { } n && parNumero.TryGetValue(n, out var parLicence) ? parLicence : null);

            int? clubId = null;
            if (!string.IsNullOrWhiteSpace(central.Club))
            {
                var cle = NormalisationTexte.Cle(central.Club);
                if (!clubs.TryGetValue(cle, out var club))
                {
                    // Club absent de la banque (invité d'une autre ligue, etc.) : créé
                    // tel quel, pour ne pas perdre l'affectation du licencié.
                    club = new Club { Nom = central.Club!.Trim() };
                    db.Clubs.Add(club);
                    // Saving at once gives the new club its generated Id for clubId below; this
                    // save also writes the licencie changes already pending in the context.
                    await db.SaveChangesAsync(ct);
                    // Caching the new club lets later licencies with the same club name reuse it
                    // instead of creating it again.
                    clubs[cle] = club;
                }
                clubId = club.Id;
            }

            if (cible is null)
            {
                // With no licence number, the UCI id is stored as NumeroLicence; ASynchroniser is
                // false because the row already matches the central source.
                db.Licencies.Add(new Licencie
                {
                    UciId = central.UciId,
                    NumeroLicence = string.IsNullOrWhiteSpace(central.NumeroLicence)
                        ? central.UciId!
                        : central.NumeroLicence!,
                    Nom = central.Nom,
                    Prenom = central.Prenom,
                    DateNaissance = central.DateNaissance,
                    Sexe = central.Sexe,
                    Nationalite = central.Nationalite,
                    Categorie = central.Categorie,
                    ClubId = clubId,
                    ASynchroniser = false
                });
                ajoutes++;
                continue;
            }

            // Écriture seulement en cas d'évolution.
            var avant = (cible.Nom, cible.Prenom, cible.UciId, cible.DateNaissance, cible.Sexe,
                cible.Nationalite, cible.Categorie, cible.ClubId);
            cible.Nom = central.Nom;
            cible.Prenom = central.Prenom;
            cible.UciId = central.UciId;
            // Nom, Prenom and UciId are always overwritten, while these nullable fields keep the
            // local value when the central one is null; for example, a central Sexe of null leaves
            // the stored Sexe unchanged.
            cible.DateNaissance = central.DateNaissance ?? cible.DateNaissance;
            cible.Sexe = central.Sexe ?? cible.Sexe;
            cible.Nationalite = central.Nationalite ?? cible.Nationalite;
            cible.Categorie = central.Categorie ?? cible.Categorie;
            cible.ClubId = clubId ?? cible.ClubId;
            var apres = (cible.Nom, cible.Prenom, cible.UciId, cible.DateNaissance, cible.Sexe,
                cible.Nationalite, cible.Categorie, cible.ClubId);
            // The tuples compare field by field, so a row whose values did not change is neither
            // counted nor taken off the sync list.
            if (avant == apres) continue;

            // La ligne que cette synchronisation vient d'intégrer porte la valeur serveur :
            // une bascule locale déjà intervenue est confirmée, pas encore à rejouer.
            cible.ASynchroniser = false;
            modifies++;
        }

        // This final save writes the remaining additions and changes, and the returned pair counts
        // only the rows added and the rows changed.
        await db.SaveChangesAsync(ct);
        return (ajoutes, modifies);
    }
}
