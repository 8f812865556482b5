namespace DrareTo.App.Models;

/// <summary>Bilan d'un passage puce lu sur une ligne (diffusé aux abonnés).</summary>
public sealed class LivePassage
{
    /// <summary>
    /// Connu and EstTest let subscribers treat unknown chips and test passages apart from real
    /// riders.
    /// </summary>
    public bool Connu { get; init; }
    public bool EstTest { get; init; }
    public string Dossard { get; init; } = string.Empty;
    public string Nom { get; init; } = string.Empty;
    public string Club { get; init; } = string.Empty;
    /// <summary>Temps intermédiaire (MM:SS.mmm) du passage.</summary>
    public string Temps { get; init; } = string.Empty;
}
