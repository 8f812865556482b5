/*
 * Reads and writes the AdressesMail address book through EF Core. Each call opens and disposes its
 * own context from the factory, so no tracked entity is shared between calls; ReplaceAllAsync
 * swaps the whole list in one transaction.
 */
using Microsoft.EntityFrameworkCore;
using DrareTo.Application.Parametres;
using DrareTo.Domain.Entities;

namespace DrareTo.Infrastructure.Persistence;

/// <summary>Carnet d'adresses mail (table <c>AdressesMail</c>) via EF Core.</summary>
public sealed class EfAdresseMailRepository : IAdresseMailRepository
{
    private readonly IDbContextFactory<DrareToDbContext> _factory;

    public EfAdresseMailRepository(IDbContextFactory<DrareToDbContext> factory) => _factory = factory;

    /// <inheritdoc />
    public async Task<IReadOnlyList<AdresseMail>> GetAllAsync(CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        return await db.AdressesMail.AsNoTracking().OrderBy(a => a.Id).ToListAsync(ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<AdresseMail> SaveAsync(AdresseMail contact, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        // Id 0 means not yet stored: Add lets the database generate the key, and SaveChanges
        // writes it back into contact, so the returned object carries its new Id.
        if (contact.Id == 0)
        {
            db.AdressesMail.Add(contact);
        }
        else
        {
            // Update marks every property modified; if no row has that Id, SaveChanges throws
            // DbUpdateConcurrencyException rather than inserting.
            db.AdressesMail.Update(contact);
        }
        await db.SaveChangesAsync(ct).ConfigureAwait(false);
        return contact;
    }

    /// <inheritdoc />
    public async Task DeleteAsync(int id, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        // Runs one DELETE without loading the row; an unknown id deletes nothing and raises no
        // error.
        await db.AdressesMail.Where(a => a.Id == id).ExecuteDeleteAsync(ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<int> ReplaceAllAsync(IReadOnlyCollection<AdresseMail> contacts, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        // The delete and the inserts share this transaction: any failure before CommitAsync rolls
        // both back and the previous list stays whole. An empty collection clears the table and
        // returns 0.
        await using var tx = await db.Database.BeginTransactionAsync(ct).ConfigureAwait(false);
        await db.AdressesMail.ExecuteDeleteAsync(ct).ConfigureAwait(false);
        // Imported rows get new ids: any id they carry belongs to the list they came from.
        db.AdressesMail.AddRange(contacts.Select(c => new AdresseMail { Type = c.Type, Nom = c.Nom, Mail = c.Mail }));
        await db.SaveChangesAsync(ct).ConfigureAwait(false);
        await tx.CommitAsync(ct).ConfigureAwait(false);
        // The count is that of the collection received, not of rows read back.
        return contacts.Count;
    }
}
