namespace DrareTo.Domain.Entities;

/// <summary>
/// Catégorie disponible dans le référentiel (synchro ffc.fr / saisie manuelle).
/// Nom est le seul champ texte obligatoire.
/// </summary>
public class CategoriePossible
{
    /// <summary>
    /// Only Nom defaults to non-null; EstActif and EstLocal default to false.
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
