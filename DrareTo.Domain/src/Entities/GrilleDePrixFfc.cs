namespace DrareTo.Domain.Entities;

/// <summary>
/// Grille de prix disponible dans le référentiel. Modèlée d'après ClubOrganisateur.
/// </summary>
public class GrilleDePrixFfc
{
    /// <summary>
    /// Every field but Id is optional; EstLocal marks entries kept locally.
    /// </summary>
    public int Id { get; set; }
    public string? Nom { get; set; }
    public int? OrdreClassement { get; set; }
    public int? NombrePrix { get; set; }
    public string? Pays { get; set; }
    public bool EstLocal { get; set; }
}
