namespace DrareTo.Timing.Frames;

/// <summary>
/// Commande envoyée au décodeur : son nom et les octets émis.
/// </summary>
public sealed record DecoderCommandSent(string Nom, byte[] Donnees);
