namespace DrareTo.Domain.Entities;

/// <summary>
/// Série de course. Chaque course a au moins une série (par défaut).
/// DecalageSecondes décale les temps de départ (départs différés).
/// </summary>
public class SerieCourse
{
    public int Id { get; set; }
    public string Libelle { get; set; } = string.Empty;
    public double? DistanceKm { get; set; }
    public int? NombreDeTours { get; set; }
    /// <summary>
    /// Seconds added to the start time of this series; 0 means no delay.
    /// </summary>
    public int DecalageSecondes { get; set; }

    // FK vers Course
    public int CourseId { get; set; }
    /// <summary>
    /// Required navigation, initialised with null! because the owning Course is filled on load.
    /// </summary>
    public Course Course { get; set; } = null!;
}
