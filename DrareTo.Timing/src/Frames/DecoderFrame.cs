namespace DrareTo.Timing.Frames;

/// <summary>
/// Trame décodée reçue du décodeur : passage, statut ou trame inconnue.
/// </summary>
public abstract record DecoderFrame;
