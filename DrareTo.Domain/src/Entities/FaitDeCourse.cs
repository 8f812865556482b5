namespace DrareTo.Domain.Entities;

/// <summary>
/// Fait de course : événement inline reliant dossard/engagement au classement.
/// Ex : "Arrachage poche N°333, ABANDON dossard N°633".
/// </summary>
public class FaitDeCourse
{
    /// <summary>
    /// CourseId and EngagementId are plain keys with no navigation properties.
    /// </summary>
    public int Id { get; set; }
    public int CourseId { get; set; }
    public int? Dossard { get; set; }
    public string NomPrenom { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to true; set false when the fact concerns someone who is not a rider.
    /// </summary>
    public bool EstCoureur { get; set; } = true;
    public string? Equipe { get; set; }
    public string? UciId { get; set; }
    public string Fait { get; set; } = string.Empty;
    public int? EngagementId { get; set; }
    public bool Penalite { get; set; }
}
