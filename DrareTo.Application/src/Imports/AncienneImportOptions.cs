namespace DrareTo.Application.Imports;

/// <summary>Ce qu'il faut reprendre.</summary>
public sealed record AncienneImportOptions
{
    /// <summary>Horodatages de passage.</summary>
    public bool Passages { get; init; } = true;

    /// <summary>
    /// Defaults to true, so transponders are imported unless the caller opts out.
    /// </summary>
    public bool Transpondeurs { get; init; } = true;

    /// <summary>
    /// Defaults to true, like the other options.
    /// </summary>
    public bool GrillesDePrix { get; init; } = true;
}
