using DrareTo.Domain.Entities;
namespace DrareTo.Application.Comites;

/// <summary>Vérifiage FFC : table des comités régionaux (ligue/comité + zone).</summary>
public interface IComiteRegionalRepository
{
    /// <summary>
    /// Returns the full reference table; no filtering by course.
    /// </summary>
    Task<IReadOnlyList<ComiteRegional>> GetAllAsync(CancellationToken ct = default);
}
