using System;
using System.Threading;
using System.Threading.Tasks;

namespace DrareTo.Timing.Transport;

/// <summary>
/// Protocole de liaison vers le chronomètre / décodeur.
/// </summary>
public enum TransportMode
{
    /// <summary>UDP.</summary>
    Udp,

    /// <summary>TCP.</summary>
    Tcp,
}

/// <summary>
/// Abstraction du canal réseau vers le décodeur, au contrat identique
/// pour UDP et TCP.
/// </summary>
public interface IDecoderTransport : IAsyncDisposable
{
    /// <summary>Vrai tant que le canal réseau est connecté au décodeur.</summary>
    bool IsConnected { get; }

    /// <summary>
    /// Établit la connexion ; l'état est exposé via <see cref="IsConnected"/>.
    /// </summary>
    Task ConnectAsync(CancellationToken ct = default);

    /// <summary>Ferme la connexion et libère les ressources du transport.</summary>
    Task DisconnectAsync(CancellationToken ct = default);

    /// <summary>
    /// Envoie une trame au décodeur.
    /// </summary>
    Task SendAsync(byte[] data, CancellationToken ct = default);

    /// <summary>
    /// Attend et retourne la prochaine trame reçue du décodeur.
    /// </summary>
    Task<string> ReceiveAsync(CancellationToken ct = default);

    /// <summary>Déclenché lorsque le décodeur est perdu (socket coupée).</summary>
    event EventHandler? Disconnected;
}
