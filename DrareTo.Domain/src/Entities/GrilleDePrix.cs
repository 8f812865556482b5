namespace DrareTo.Domain.Entities;

/// <summary>
/// Grille de prix : ensemble des montants attribués aux N premières places d'une course.
/// Une course peut être liée à une grille (colonne GrilleDePrixId).
/// </summary>
public class GrilleDePrix
{
    /// <summary>
    /// Prize grid; Prix starts empty, so a new grid awards nothing.
    /// </summary>
    public int Id { get; set; }
    public string Nom { get; set; } = string.Empty;

    public ICollection<PrixGrille> Prix { get; set; } = [];
}
