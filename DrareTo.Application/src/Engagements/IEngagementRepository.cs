using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;
namespace DrareTo.Application.Engagements;

public interface IEngagementRepository
{
    Task<IReadOnlyList<Engagement>> GetByCourseAsync(int courseId, CancellationToken ct = default);

    /// <summary>Remplace en bloc les heures de départ d'une course (ScratchId → heure ; null = effacer),
    /// en une seule transaction. Utilisé par l'import de départs et la re-sélection.</summary>
    Task EnregistrerHeuresDepartAsync(int courseId,
        IReadOnlyDictionary<int, TimeSpan?> heures, CancellationToken ct = default);

    Task<Engagement?> GetAsync(int id, CancellationToken ct = default);
    Task<Engagement?> GetDernierParLicencieAsync(int licencieId, CancellationToken ct = default);
    /// <summary>
    /// Proposes the next free bib number in the course.
    /// </summary>
    Task<int> NextDossardAsync(int courseId, CancellationToken ct = default);
    /// <summary>
    /// exceptId excludes the entry being edited so its own bib does not count as a collision.
    /// </summary>
    Task<bool> DossardExistsAsync(int courseId, int dossard, int? exceptId = null, CancellationToken ct = default);

    Task<Engagement> AddAsync(Engagement engagement, CancellationToken ct = default);
    Task UpdateAsync(Engagement engagement, CancellationToken ct = default);
    Task DeleteAsync(int id, CancellationToken ct = default);
    Task<int> DeleteAllByCourseAsync(int courseId, CancellationToken ct = default);

    /// <summary>
    /// Moves the listed entries by delta positions and returns the affected ids.
    /// </summary>
    Task<IReadOnlyList<int>> DeplacerAsync(int courseId, IReadOnlyList<int> engagementIds, int delta,
        CancellationToken ct = default);

    /// <summary>Fixe la liste des partants : ceux de la liste → Partant, les autres → NonPartant.</summary>
    Task SetPartantsAsync(int courseId, IReadOnlyCollection<int> partantIds, CancellationToken ct = default);

    /// <summary>Change le statut d'un engagement (impact sur le statut du classement).</summary>
    Task SetStatutAsync(int engagementId, StatutCoureur statut, CancellationToken ct = default);

    /// <summary>Attribue les numéros de transpondeur aux engagements atteignant le
    /// capital au `TranspondeursMin` de la course sans le sien (actualisation, pas
    /// écrasement — spec 5.5.1) ; soustrait les numéros déjà utilisés. Renvoie le nombre attribué.</summary>
    Task<int> AttribuerTranspondeursAutoAsync(int courseId, CancellationToken ct = default);
}
