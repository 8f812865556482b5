using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using DrareTo.Timing.Frames;

namespace DrareTo.Timing.Service;

/// <summary>
/// Service consommé par les vues : il expose la liaison au chronomètre,
/// les passages reçus, les événements d'état et les commandes de
/// l'interface.
/// </summary>
public interface ITimingService : IAsyncDisposable
{
    /// <summary>Vrai tant que le décodeur est connecté à un chrono.</summary>
    bool IsConnected { get; }

    /// <summary>
    /// Flux des passages reconnus.
    /// </summary>
    ChannelReader<PassageFrame> Passages { get; }

    /// <summary>
    /// Statut du chronomètre : horloge affichée, temps de course, état
    /// arrêt et niveau de bruit.
    /// </summary>
    event EventHandler<StatusFrame>? StatusUpdated;

    /// <summary>Trame brute reçue du chrono — pour le journal de session.</summary>
    event EventHandler<string>? FrameReceived;

    /// <summary>
    /// Commande envoyée au chrono.
    /// </summary>
    event EventHandler<DecoderCommandSent>? CommandSent;

    /// <summary>
    /// La liaison vient de changer d'état (connexion ou déconnexion).
    /// La valeur est l'état à jour.
    /// </summary>
    event EventHandler<TimingConnectionState>? ConnectionChanged;

    /// <summary>
    /// Connecte le chronomètre.
    /// </summary>
    Task ConnectAsync(CancellationToken ct = default);

    /// <summary>Déconnecte le chronomètre.</summary>
    Task DisconnectAsync();

    /// <summary>Démarre le chronomètre.</summary>
    Task StartChronoAsync(CancellationToken ct = default);

    /// <summary>Arrête le chronomètre.</summary>
    Task StopChronoAsync(CancellationToken ct = default);

    /// <summary>
    /// Accuse réception du passage en attente.
    /// </summary>
    Task AcknowledgePassageAsync(CancellationToken ct = default);
}

/// <summary>État de la connexion au chrono, exposé par
/// l'événement <see cref="ITimingService.ConnectionChanged"/>.</summary>
public enum TimingConnectionState
{
    /// <summary>Aucune liaison.</summary>
    Disconnected,

    /// <summary>Le décodeur est joint et connecté à un chrono.</summary>
    Connected,
}
