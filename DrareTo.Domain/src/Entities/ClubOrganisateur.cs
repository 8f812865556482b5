namespace DrareTo.Domain.Entities;

/// <summary>
/// Club organisateur (saisie libre en WinForms). Migre depuis la colonne texte
/// Comiteclub.NomOrganisateur, normalisée vers cette table avec référentiel.
/// </summary>
public class ClubOrganisateur
{
    /// <summary>
    /// CodeComite is a plain optional number, not a foreign key to ComiteRegional.
    /// </summary>
    public int Id { get; set; }
    public string Nom { get; set; } = string.Empty;
    public int? CodeComite { get; set; }
    public string? Pays { get; set; }
}
