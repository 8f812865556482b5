/*
 * Declares reading and saving of the organisation's single settings record, with no key since only
 * one exists.
 */
using DrareTo.Domain.Entities;

namespace DrareTo.Application.Parametres;

/// <summary>Paramètres de l'organisation (singleton).</summary>
public interface IParametresRepository
{
    Task<Domain.Entities.Parametres> GetAsync(CancellationToken ct = default);
    Task SaveAsync(Domain.Entities.Parametres parametres, CancellationToken ct = default);
}
