using DrareTo.Domain.Enums;

namespace DrareTo.Domain.Entities;

/// <summary>
/// Résultat d'une étape (= d'un engagement) : rang scratch, temps, classement.
/// La table n'existe pas dans GestionParcours ; elle est calculée et persistée par DrareTo.
/// </summary>
public class ResultatEtape
{
    public int Id { get; set; }

    // FK vers Course (étape = course)
    public int CourseId { get; set; }
    public Course Course { get; set; } = null!;

    // FK vers Engagement
    public int EngagementId { get; set; }
    public Engagement Engagement { get; set; } = null!;

    /// <summary>
    /// Null rank or time means no scratch result has been computed for this entry.
    /// </summary>
    public int? RangScratch { get; set; }
    public TimeSpan? Temps { get; set; }

    public int NombreDeTours { get; set; }
    /// <summary>
    /// Laps behind the leader, alongside the lap count actually completed.
    /// </summary>
    public int ToursDeRetard { get; set; }
    /// <summary>
    /// Defaults to EnCourse until a final status is set.
    /// </summary>
    public StatutCoureur Statut { get; set; } = StatutCoureur.EnCourse;
    public TimeSpan? Penalite { get; set; }
}
