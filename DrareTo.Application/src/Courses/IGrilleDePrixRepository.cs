/*
 * Persistence contract for prize grids: list all, fetch by id with a nullable result, save with an
 * int result, and delete by id.
 */
using DrareTo.Domain.Entities;
namespace DrareTo.Application.Courses;

public interface IGrilleDePrixRepository
{
    Task<IReadOnlyList<GrilleDePrix>> GetAllAsync(CancellationToken ct = default);
    Task<GrilleDePrix?> GetAsync(int id, CancellationToken ct = default);
    Task<int> SaveAsync(GrilleDePrix grille, CancellationToken ct = default);
    Task DeleteAsync(int id, CancellationToken ct = default);
}
