namespace DrareTo.Timing.Frames;

/// <summary>
/// Lecture d'un transpondeur : puce, temps de passage, boucle, puissance et batterie.
/// </summary>
public sealed record PassageFrame : DecoderFrame
{
    public required string NumeroTranspondeur { get; init; }
    public TimeSpan TempsPassage { get; init; }
    public BoucleType Boucle { get; init; }
    public int? PuissanceReception { get; init; }
    public int? NiveauBatterie { get; init; }
}
