namespace DrareTo.Domain.Entities;

/// <summary>
/// Ligne de la grille de départ cyclo-cross. 2 lignes physiques par classement,
/// groupées par OrdreClassement.
/// </summary>
public class GrilleCxLigne
{
    /// <summary>
    /// Two rows per ranking, grouped by OrdreClassement and ordered by Ligne.
    /// </summary>
    public int Id { get; set; }
    public int CourseId { get; set; }
    public int OrdreClassement { get; set; }
    public int Ligne { get; set; }
    public int Dossard { get; set; }
    public string NomPrenom { get; set; } = string.Empty;
    public string? Club { get; set; }
    public string? UciId { get; set; }
    /// <summary>
    /// Ranking is kept as text and defaults to empty.
    /// </summary>
    public string Ranking { get; set; } = string.Empty;
    public int TypeGrille { get; set; }
    public int EngagementId { get; set; }
}
