namespace DrareTo.Application.Classements;

/// <summary>
/// En-tête d'un feuillet de classement : métadonnées de la course.
/// </summary>
/// <param name="NomCourse">Intitulé de l'épreuve.</param>
/// <param name="Lieu">Lieu de l'épreuve (ex. <c>Vierzon</c>).</param>
/// <param name="Date">Date de l'épreuve.</param>
/// <param name="CodeEpreuve">Code de l'épreuve (ex. <c>E100</c>).</param>
/// <param name="Discipline">Discipline de l'épreuve.</param>
/// <param name="Organisateur">Organisateur de l'épreuve.</param>
public sealed record EnTeteClassement(
    string NomCourse,
    string Lieu,
    DateOnly Date,
    string CodeEpreuve,
    string Discipline,
    string Organisateur);
