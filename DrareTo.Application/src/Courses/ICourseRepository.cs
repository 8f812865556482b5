using DrareTo.Domain.Entities;
namespace DrareTo.Application.Courses;

public interface ICourseRepository
{
    Task<IReadOnlyList<Course>> GetAllAsync(CancellationToken ct = default);
    Task<Course?> GetAsync(int id, CancellationToken ct = default);
    Task<Course> AddAsync(Course course, CancellationToken ct = default);
    Task UpdateAsync(Course course, CancellationToken ct = default);
    Task DeleteAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Returns an int unlike AddAsync, which returns the stored course.
    /// </summary>
    Task<int> SaveAsync(Course course, CancellationToken ct = default);
    /// <summary>Copie neutre d'une course : sélection (en-tête, métadonnées FFC, résultat
    /// automatique…) + structure (catégories, séries, officiels, commissaires) ; engagés exclus
    /// (<paramref name="avecEngagements"/> pour y inclure aussi les engagés).</summary>
    Task<Course> DuplicateAsync(int id, bool avecEngagements = false, CancellationToken ct = default);
    /// <summary>
    /// Replaces the race's categories and series together and returns the updated course.
    /// </summary>
    Task<Course> SaveCategoriesSeriesAsync(
        int courseId,
        IReadOnlyList<CategorieCourse> categories,
        IReadOnlyList<SerieCourse> series,
        CancellationToken ct = default);
    /// <summary>
    /// Null is accepted for the header image.
    /// </summary>
    Task SaveEnteteAsync(int courseId, byte[]? entete, CancellationToken ct = default);
    Task SaveOfficielsAsync(int courseId, IReadOnlyList<Officiel> officiels, CancellationToken ct = default);
    Task SaveGroupesAsync(
        IReadOnlyList<CategorieCourse> categories,
        IReadOnlyList<SerieCourse> series,
        CancellationToken ct = default);
    // Clubs
    Task<IReadOnlyList<Club>> GetClubsAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns the existing club for this name or creates it, so imports do not duplicate clubs.
    /// </summary>
    Task<Club> EnsureClubAsync(string nom, string? codeFFC, CancellationToken ct = default);

    /// <summary>Communiqué et texte des faits de course : champs d'en-tête de la
    /// fiche technique (FT col. W, procès-verbal), non imprimés en domaine 1.</summary>
    Task SaveCommuniqueAsync(int courseId, string communique, string faitsDeCourse,
        CancellationToken ct = default);
    /// <summary>Met à jour le seul texte agrégé des faits de course.</summary>
    Task UpdateFaitsTexteAsync(int courseId, string faitsDeCourse, CancellationToken ct = default);
}
