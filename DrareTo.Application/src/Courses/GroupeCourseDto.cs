namespace DrareTo.Application.Courses;

/// <summary>Projection client allégée d'un groupe de course (sans dépendance domain).</summary>
public sealed record GroupeCourseDto(
    string Libelle,
    double? DistanceKm,
    int? NombreDeTours,
    int DecalageSecondes);
