using DrareTo.Domain.Entities;

namespace DrareTo.Application.Passages;

/// <summary>Abstraction de persistance du chronométrage.</summary>
public interface IPassageRepository
{
    /// <summary>Engagé dont le transpondeur correspond au numéro décodé (vue Engagement).</summary>
    Task<EngagementRef?> FindEngagementAsync(int courseId, string numeroTranspondeur, CancellationToken ct = default);
    /// <summary>
    /// The returned flag tells the caller whether the passage was actually stored.
    /// </summary>
    Task<bool> AddPassageAsync(Passage passage, CancellationToken ct = default);
    /// <summary>
    /// Every passage of the race, the source for the rankings.
    /// </summary>
    Task<IReadOnlyList<Passage>> GetByCourseAsync(int courseId, CancellationToken ct = default);
    /// <summary>Supprime le dernier passage net de l'engagé ; vrai si une ligne a bien été effacée.</summary>
    Task<bool> SupprimerDernierPassageAsync(int courseId, int engagementId, CancellationToken ct = default);
    /// <summary>Corrige le dernier passage net de l'engagé — date et heure du jour inchangées, seule l'heure change.</summary>
    Task<bool> ModifierDernierPassageAsync(int courseId, int engagementId, TimeSpan tempsPassage, TimeSpan tempsEnregistre, CancellationToken ct = default);
    /// <summary>Annule le tour refusé par le passage Comptage : supprime tous les passages nets de l'engagé à partir
    /// du tour indiqué (le système recolle les sorties à l'entrée-suivante, l'annulation vaut donc pour l'engagé
    /// complet).</summary>
    Task<int> SupprimerPassagesDepuisTourAsync(int courseId, int engagementId, int tour, CancellationToken ct = default);
    /// <summary>
    /// Clears all the timing of the race; it cannot be narrowed to one rider.
    /// </summary>
    Task SupprimerTousPassagesAsync(int courseId, CancellationToken ct = default);
}
