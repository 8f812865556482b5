using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;
namespace DrareTo.Application.Classements;

public interface IResultatEtapeRepository
{
    Task<IReadOnlyList<ResultatEtape>> GetByCourseAsync(int courseId, CancellationToken ct = default);
    /// <summary>
    /// Creates or replaces the stage result of one entry; temps and rangScratch are null when none
    /// applies.
    /// </summary>
    Task UpsertAsync(int courseId, int engagementId, StatutCoureur statut, TimeSpan? temps,
        int? rangScratch, int toursDeRetard, int nombreDeTours = 0, CancellationToken ct = default);

    /// <summary>Ajoute (signe) un décalage au temps de tous les classés « Relais validé » de la course (spec §5.9.5).</summary>
    Task<int> DecalerTempsAsync(int courseId, TimeSpan decalage, CancellationToken ct = default);

    /// <summary>Renumérote le classement (1..n) selon l'ordre service, écart 0, toute catégorie.
    /// Les ordres valant 9999 sont laissés inchangés (spec §5.7.8).</summary>
    Task RenumeroterAsync(int courseId, IReadOnlyList<int> engagementIdsDansLordre,
        CancellationToken ct = default);
    /// <summary>
    /// Removes one entry's result; SupprimerClassesAsync targets classified riders only,
    /// SupprimerToutAsync the whole race.
    /// </summary>
    Task DeleteAsync(int courseId, int engagementId, CancellationToken ct = default);
    Task SupprimerClassesAsync(int courseId, CancellationToken ct = default);
    Task SupprimerToutAsync(int courseId, CancellationToken ct = default);
}
