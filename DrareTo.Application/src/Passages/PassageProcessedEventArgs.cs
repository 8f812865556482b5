using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;

namespace DrareTo.Application.Passages;

/// <summary>
/// Une référence légère vers un engagement actif, servie par le cache de résolution.
/// </summary>
/// <param name="Id">Identifiant de l'engagement.</param>
/// <param name="Dossard">Numéro de dossard.</param>
/// <param name="Statut">Statut du coureur.</param>
public sealed record EngagementRef(int Id, int Dossard, StatutCoureur Statut);

/// <summary>
/// Données d'un passage qui vient d'être pris en compte par le pipeline.
/// </summary>
public sealed class PassageProcessedEventArgs : EventArgs
{
    /// <summary>Le passage enregistré.</summary>
    public required Passage Passage { get; init; }

    /// <summary>Engagement résolu, le cas échéant.</summary>
    public EngagementRef? Engagement { get; init; }

    /// <summary>Issue du passage.</summary>
    public PassageOutcome Outcome { get; init; }
}
