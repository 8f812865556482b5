using DrareTo.Domain.Entities;

namespace DrareTo.Application.Parametres;

/// <summary>Annuaire des adresses de courriels (liste paramétrable).</summary>
public interface IAdresseMailRepository
{
    /// <summary>
    /// The whole address book, to fill the configurable list.
    /// </summary>
    Task<IReadOnlyList<AdresseMail>> GetAllAsync(CancellationToken ct = default);
    /// <summary>Ajoute si Id = 0, sinon met à jour.</summary>
    Task<AdresseMail> SaveAsync(AdresseMail contact, CancellationToken ct = default);
    /// <summary>
    /// Removes one address by id; the other entries are left as they are.
    /// </summary>
    Task DeleteAsync(int id, CancellationToken ct = default);
    /// <summary>Remplace toute la table atomiquement (import d'une liste). Renvoie le nombre importé.</summary>
    Task<int> ReplaceAllAsync(IReadOnlyCollection<AdresseMail> contacts, CancellationToken ct = default);
}
