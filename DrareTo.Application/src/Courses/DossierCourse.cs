/*
 * Describes an exported course dossier as serializable records: an envelope holds a format
 * version, an export time, one course and optional engagements.
 */
namespace DrareTo.Application.Courses;

/// <summary>
/// Engagements is nullable, so a dossier can carry the course without any entries.
/// </summary>
public sealed record DossierCourse(
    int Version,
    DateTime ExporteLe,
    CourseDto Course,
    IReadOnlyList<EngagementDto>? Engagements)
{
    /// <summary>Version de format courante du schéma.</summary>
    public const int VersionCourante = 1;
}

/// <summary>
/// Categories, series and officials are nested lists, the date stays a plain string, and the header
/// image is raw bytes.
/// </summary>
public sealed record CourseDto(
    string Nom,
    string CodeEpreuve,
    string Date,
    string Lieu,
    DrareTo.Domain.Enums.TypeCourse Type,
    DrareTo.Domain.Enums.FormatCourse Format,
    int NombreDeToursClm,
    double DistanceKm,
    double DistanceTourKm,
    int NombreDeTours,
    int DelaiPourcentage,
    bool ClassementEquipe,
    bool ClassementEquipeParPoints,
    bool ClassementEquipeParTemps,
    int ClassementEquipeNbCoureurs,
    string ClubOrganisateur,
    string ClubOrganisateurCodeFFC,
    string Communique,
    string FaitsDeCourse,
    byte[] EnteteImage,
    IReadOnlyList<GroupeCourseDto> Categories,
    IReadOnlyList<GroupeCourseDto> Series,
    IReadOnlyList<OfficielDto> Officiels);
