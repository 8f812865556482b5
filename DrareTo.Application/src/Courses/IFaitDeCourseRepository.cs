/*
 * Stores race incidents by race: list all for a race, save one and get it back, delete by id.
 */
using DrareTo.Domain.Entities;
namespace DrareTo.Application.Courses;

public interface IFaitDeCourseRepository
{
    Task<IReadOnlyList<FaitDeCourse>> GetByCourseAsync(int courseId, CancellationToken ct = default);
    Task<FaitDeCourse> SaveAsync(FaitDeCourse fait, CancellationToken ct = default);
    Task DeleteAsync(int id, CancellationToken ct = default);
}
