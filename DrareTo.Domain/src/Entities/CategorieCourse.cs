namespace DrareTo.Domain.Entities;

/// <summary>
/// Catégorie de course. Chaque course a toujours au moins une catégorie (par défaut).
/// DistanceKm et NombreDeTours définissent la distance de la catégorie (null = course entière).
/// DecalageSecondes décale les temps de départ (départs différés).
/// </summary>
public class CategorieCourse
{
    public int Id { get; set; }
    public string Libelle { get; set; } = string.Empty;
    /// <summary>
    /// Null distance or lap count means the category covers the whole course.
    /// </summary>
    public double? DistanceKm { get; set; }
    public int? NombreDeTours { get; set; }
    /// <summary>
    /// Seconds added to this category's start; 0 means it starts with the course.
    /// </summary>
    public int DecalageSecondes { get; set; }

    // FK vers Course
    public int CourseId { get; set; }
    public Course Course { get; set; } = null!;
}
