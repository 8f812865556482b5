/*
 * Contract that asynchronously computes a race's complete classification from its id.
 */
namespace DrareTo.Application.Classements;

public interface IClassementService
{
    Task<ClassementCourse> CalculerAsync(int courseId, CancellationToken ct = default);
}
