using DrareTo.Domain.Enums;

namespace DrareTo.Domain.Entities;

/// <summary>
/// Officiel désigné pour une course (président, juge, commissaire...).
/// Identité dénormalisée (NomPrenom, ComiteRegional, Qualification).
/// </summary>
public class Officiel
{
    /// <summary>
    /// Course official; identity fields are plain text, so renaming a person elsewhere does not
    /// change them.
    /// </summary>
    public int Id { get; set; }

    public int CourseId { get; set; }
    public Course Course { get; set; } = null!;

    public RoleOfficiel Role { get; set; }
    public string? NomPrenom { get; set; }
    public string? ComiteRegional { get; set; }
    public string? Qualification { get; set; }
}
