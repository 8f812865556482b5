using System;

namespace DrareTo.Timing.Transport;

/// <summary>
/// Réglages de la liaison réseau vers le décodeur : adresse, port, protocole et délais.
/// </summary>
public sealed class DecoderOptions
{
    /// <summary>Adresse du décodeur (réglage <c>Parametres.DecoderHost</c>).</summary>
    public string Host { get; init; } = "192.168.0.10";

    /// <summary>Port du décodeur (réglage <c>Parametres.DecoderPort</c>).</summary>
    public int Port { get; init; } = 2008;

    public TransportMode Mode { get; init; } = TransportMode.Udp;

    /// <summary>Attente de la première réponse du décodeur à la connexion.</summary>
    public TimeSpan DelaiConnexion { get; init; } = TimeSpan.FromSeconds(3);

    /// <summary>
    /// Silence au-delà duquel la liaison est tenue pour perdue : le décodeur envoie un statut
    /// chaque seconde, plusieurs statuts manqués signent la perte.
    /// </summary>
    public TimeSpan DelaiPerteLiaison { get; init; } = TimeSpan.FromSeconds(5);
}
