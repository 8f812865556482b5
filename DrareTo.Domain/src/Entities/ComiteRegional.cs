namespace DrareTo.Domain.Entities;

/// <summary>
/// Comité régional (rattache des clubs). Migre depuis la table CrParametres
/// (Libelle devient Nom, CrParametresID devient Id).
/// </summary>
public class ComiteRegional
{
    /// <summary>
    /// Regional committee; Clubs starts empty so a new committee has no attached clubs.
    /// </summary>
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Nom { get; set; } = string.Empty;

    public ICollection<Club> Clubs { get; set; } = new List<Club>();
}
