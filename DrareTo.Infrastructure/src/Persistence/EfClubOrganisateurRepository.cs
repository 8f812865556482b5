/*
 * Mirrors the server's list of organising clubs into the local table and reads it back.
 * SynchroniserAsync loads every local row tracked, then updates or adds each incoming club under
 * the server's id. It then removes local rows the server did not send and saves once. GetAsync
 * reads untracked rows sorted by name.
 */
using Microsoft.EntityFrameworkCore;
using DrareTo.Application.Sync;
using DrareTo.Domain.Entities;

namespace DrareTo.Infrastructure.Persistence;

/// <summary>
/// Cache local des clubs organisateurs (table <c>Club_organisateurs</c>), tenu à l'image de la
/// liste du serveur central : l'id est celui du serveur, jamais généré ici.
/// </summary>
public sealed class EfClubOrganisateurRepository : IClubOrganisateurRepository
{
    private readonly IDbContextFactory<DrareToDbContext> _factory;

    public EfClubOrganisateurRepository(IDbContextFactory<DrareToDbContext> factory) => _factory = factory;

    /// <inheritdoc />
    public async Task<(int inserees, int misAJour, int supprimes)> SynchroniserAsync(
        IReadOnlyCollection<ClubOrganisateur> clubs, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        var locaux = await db.ClubsOrganisateurs.ToDictionaryAsync(c => c.Id, ct).ConfigureAwait(false);
        var idsServeur = new HashSet<int>();
        int inserees = 0, misAJour = 0, supprimes = 0;
        foreach (var c in clubs)
        {
            idsServeur.Add(c.Id);
            if (locaux.TryGetValue(c.Id, out var l))
            {
                l.Nom = c.Nom;
                l.CodeComite = c.CodeComite;
                l.Pays = c.Pays;
                // Counted as updated whenever the id matches, even if no value changed.
                misAJour++;
            }
            else
            {
                var nouveau = new ClubOrganisateur { Id = c.Id, Nom = c.Nom, CodeComite = c.CodeComite, Pays = c.Pays };
                db.ClubsOrganisateurs.Add(nouveau);
                // Registering the new entity makes a repeated id in the input update it instead of
                // adding it twice. Example: input ids 1, 2, 2 against local 1 and 3 gives 1
                // inserted, 2 updated, 1 removed.
                locaux[c.Id] = nouveau;
                inserees++;
            }
        }
        // The entity has no active flag: a club the server no longer lists is removed.
        foreach (var l in locaux.Values.Where(l => !idsServeur.Contains(l.Id)))
        {
            db.ClubsOrganisateurs.Remove(l);
            supprimes++;
        }
        // One SaveChanges, which EF Core runs in a single transaction, so the table moves to the
        // new list at once; an empty input removes every row.
        await db.SaveChangesAsync(ct).ConfigureAwait(false);
        return (inserees, misAJour, supprimes);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ClubOrganisateur>> GetAsync(int? codeComite = null, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        var q = db.ClubsOrganisateurs.AsNoTracking();
        // A null code returns every club; otherwise only exact matches, never clubs whose
        // CodeComite is null.
        if (codeComite is not null)
        {
            q = q.Where(c => c.CodeComite == codeComite);
        }
        return await q.OrderBy(c => c.Nom).ToListAsync(ct).ConfigureAwait(false);
    }
}
