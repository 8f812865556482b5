namespace DrareTo.Domain.Entities;

/// <summary>
/// Un prix dans une grille de prix : montant attribué à une place donnée.
/// </summary>
public class PrixGrille
{
    /// <summary>
    /// One place-to-amount pair; Place and Montant are both required here.
    /// </summary>
    public int Id { get; set; }
    public int GrilleDePrixId { get; set; }
    public GrilleDePrix GrilleDePrix { get; set; } = null!;
    public int Place { get; set; }
    public decimal Montant { get; set; }
}
