using System;

namespace DrareTo.Timing.Chrono;

/// <summary>
/// Une impulsion émise par le chronomètre CF-609 (Tag) : le canal
/// d'arrivée qui a été déclenché et l'heure du chronomètre.
/// </summary>
/// <param name="Entree">Canal d'arrivée.</param>
/// <param name="Heure">Temps du chronomètre, origine 00:00:00.</param>
public sealed record ImpulsionTag(int Entree, TimeSpan Heure)
{
    /// <summary>
    /// Canal du poste d'arrivée de la piste.
    /// </summary>
    public const int EntreeArrivee = 4;

    /// <summary>Vrai si l'impulsion a été émise sur le canal d'arrivée.</summary>
    public bool EstArrivee => Entree == EntreeArrivee;
}
