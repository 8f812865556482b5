namespace DrareTo.Domain.Entities;

/// <summary>
/// Prix d'une ligne de grille fédérale. Migre depuis CrMagPrix (ligne de prix).
/// Le Prix est nullable.
/// </summary>
public class PrixFederation
{
    public int Id { get; set; }

    /// <summary>
    /// Grid link is a nullable plain key with no navigation property.
    /// </summary>
    public int? GrilleId { get; set; }
    public int? Place { get; set; }
    public decimal? Prix { get; set; }
    public bool EstLocal { get; set; }
}
