namespace DrareTo.Application.Imports;

/// <summary>
/// Métadonnées portées par l'en-tête d'un export CICLE (FFC) : l'épreuve à laquelle appartiennent
/// les engagements et les résultats du bloc.
/// </summary>
/// <param name="CodeEpreuve">
/// Identifiant court de l'épreuve dans la saison FFC (<c>BBBB_SSSS</c>). Unique en saison, donc
/// candidat naturel pour l'aligner sur <c>NumeroCourse</c> du domaine au moment de l'import.
/// </param>
/// <param name="NomCourse">Libellé lisible de l'épreuve.</param>
/// <param name="Date">Jour de la course.</param>
/// <param name="Discipline">
/// Discipline telle que déclarée par le fichier (champ libre ; on ne la normalise pas ici).
/// </param>
public sealed record CicleEpreuve(
    string CodeEpreuve,
    string NomCourse,
    DateOnly Date,
    string Discipline
);
