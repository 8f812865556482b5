namespace DrareTo.Application.Passages;

/// <summary>
/// Options d'exécution du pipeline de traitement des passages.
/// </summary>
public sealed class PassageProcessingOptions
{
    /// <summary>Ne retient qu'un seul passage par engagement.</summary>
    public bool UnSeulPassage { get; set; }

    /// <summary>Active le mode test.</summary>
    public bool ModeTest { get; set; }

    /// <summary>Les passages lus sont ignorés : ni enregistrés, ni remontés, ni comptés.</summary>
    public bool NePasCompterLesTours { get; set; }

    /// <summary>Intervalle de non-détection.</summary>
    public TimeSpan TempsNonDetection { get; set; } = TimeSpan.FromSeconds(30);
}
