namespace DrareTo.Domain.Entities;

/// <summary>
/// Série disponible dans le référentiel (saisie manuelle ou historique CrMagCategorieSerie).
/// Nom est le seul champ texte obligatoire.
/// </summary>
public class SeriePossible
{
    /// <summary>
    /// Reference entry; Ordre, both abbreviations and Pays are optional, and EstActif and EstLocal
    /// default to false.
    /// </summary>
    public int Id { get; set; }
    public string Nom { get; set; } = string.Empty;
    public int? Ordre { get; set; }
    public string? Abrev1 { get; set; }
    public string? Abrev2 { get; set; }
    public string? Pays { get; set; }
    public bool EstActif { get; set; }
    public bool EstLocal { get; set; }
}
