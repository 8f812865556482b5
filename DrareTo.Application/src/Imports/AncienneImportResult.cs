namespace DrareTo.Application.Imports;

/// <summary>Total d'un <see cref="AncienneBaseImporteur.ImporterAsync"/> : ce qui est entré, par agrégat.</summary>
public sealed record AncienneImportResult
{
    public int Courses { get; init; }

    public int Engagements { get; init; }

    public int Licencies { get; init; }

    public int Resultats { get; init; }

    /// <summary>Horodatages de passage.</summary>
    public int Passages { get; init; }

    public int Transpondeurs { get; init; }

    public int GrillesDePrix { get; init; }

    /// <summary>
    /// Never null by default: an empty list means no warnings.
    /// </summary>
    public IReadOnlyList<string> Avertissements { get; init; } = Array.Empty<string>();
}
