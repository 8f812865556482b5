/*
 * Declares asynchronous access to transponder records: load all, save many or one, delete by id.
 */
using DrareTo.Domain.Entities;

namespace DrareTo.Application.Transpondeurs;

/// <summary>Abstraction de persistance des transpondeurs.</summary>
public interface ITranspondeurRepository
{
    Task<IReadOnlyList<Transpondeur>> GetAllAsync(CancellationToken ct = default);
    Task SaveAllAsync(IReadOnlyList<Transpondeur> transpondeurs, CancellationToken ct = default);
    /// <summary>
    /// Single-record save; unlike SaveAllAsync, it returns an integer.
    /// </summary>
    Task<int> SaveAsync(Transpondeur transpondeur, CancellationToken ct = default);
    Task DeleteAsync(int id, CancellationToken ct = default);
}
