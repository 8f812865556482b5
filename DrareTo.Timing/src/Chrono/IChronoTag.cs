using System;
using System.Threading;
using System.Threading.Tasks;

namespace DrareTo.Timing.Chrono;

/// <summary>
/// Connexion au chronomètre CF-609 (Tag) — lecture seule : rien n'est
/// envoyé au chronomètre, on écoute le flux d'impulsions qu'il émet.
/// </summary>
public interface IChronoTag : IDisposable
{
    /// <summary>Vrai tant que la socket TCP est connectée.</summary>
    bool Connecte { get; }

    /// <summary>Impulsion reçue — canal d'arrivée et heure du chrono.</summary>
    event EventHandler<ImpulsionTag>? ImpulsionRecue;

    /// <summary>Message d'état à afficher ou journaliser.</summary>
    event EventHandler<string>? EtatChange;

    /// <summary>
    /// Connecte la socket au chronomètre. Aucune nouvelle tentative n'est
    /// faite en cas d'échec : la reconnexion est à la charge de l'appelant.
    /// </summary>
    Task<bool> ConnecterAsync(string adresse, int port = ChronoTag.PortParDefaut, CancellationToken ct = default);

    /// <summary>Ferme la socket.</summary>
    Task DeconnecterAsync();
}
