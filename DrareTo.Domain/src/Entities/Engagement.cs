using DrareTo.Domain.Enums;

namespace DrareTo.Domain.Entities;

/// <summary>
/// Engagement d'un licencié à une étape (course).
/// Regroupe les champs de LicencieStocke + Inscription + TranspPresent + InscritMessage.
/// </summary>
public class Engagement
{
    /// <summary>
    /// Rider entry for one course; the course and licence keys are both required.
    /// </summary>
    public int Id { get; set; }

    // FK vers Course
    public int CourseId { get; set; }
    public Course Course { get; set; } = null!;

    // FK vers Licencie
    public int LicencieId { get; set; }
    public Licencie Licencie { get; set; } = null!;

    public int Dossard { get; set; }
    /// <summary>
    /// Optional transponder number stored as text, matching Passage.NumeroTranspondeur.
    /// </summary>
    public string? NumeroTranspondeur { get; set; }
    public string? Categorie { get; set; }
    public string? Serie { get; set; }
    public decimal? Montant { get; set; }
    public bool Paye { get; set; }
    public bool Internet { get; set; }
    /// <summary>
    /// Null start time means the entrant has no individual start time.
    /// </summary>
    public TimeSpan? HeureDepart { get; set; }

    /// <summary>Statut du coureur sur cette course.</summary>
    public StatutCoureur Statut { get; set; } = StatutCoureur.EnCourse;

    // FK vers ResultatEtape (nullable car créé seulement après clôture)
    public ResultatEtape? Resultat { get; set; }

    /// <summary>
    /// Passes matched to this entry; unmatched passes stay on the Course only.
    /// </summary>
    public ICollection<Passage> Passages { get; set; } = [];
}
