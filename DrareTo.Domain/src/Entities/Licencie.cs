namespace DrareTo.Domain.Entities;

/// <summary>
/// Licencié. Issu de la GestionParcours (champs de LicencieStocke) puis enrichi localement
/// (synchronisation distante ffc.fr/ffsport.fr : club, etc.).
/// </summary>
public class Licencie
{
    /// <summary>
    /// Licensed rider; NumeroLicence defaults to empty, so an unset licence is an empty string
    /// rather than null.
    /// </summary>
    public int Id { get; set; }

    public string NumeroLicence { get; set; } = string.Empty;
    public string Nom { get; set; } = string.Empty;
    public string Prenom { get; set; } = string.Empty;
    public DateOnly? DateNaissance { get; set; }
    public string? Sexe { get; set; }
    public string? UciId { get; set; }
    public string? Nip { get; set; }
    public string? Nationalite { get; set; }
    public string? Categorie { get; set; }
    /// <summary>
    /// Optional club link; null leaves the rider with no club.
    /// </summary>
    public int? ClubId { get; set; }
    public Club? Club { get; set; }

    /// <summary>Drapeau "à synchroniser" pour la sync distante.</summary>
    public bool ASynchroniser { get; set; }

    /// <summary>
    /// Starts as an empty list so callers can add engagements without a null check.
    /// </summary>
    public ICollection<Engagement> Engagements { get; set; } = new List<Engagement>();
}
