namespace DrareTo.Timing.Frames;

/// <summary>
/// Famille de boucle : départ ou box.
/// </summary>
public enum BoucleType
{
    /// <summary>Type inconnu.</summary>
    Inconnue = 0,

    /// <summary>Boucle de départ.</summary>
    Start,

    /// <summary>Boucle box.</summary>
    Box,
}
