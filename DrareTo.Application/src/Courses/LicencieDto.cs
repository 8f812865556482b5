namespace DrareTo.Application.Courses;

/// <summary>Projection légère d'un licencié retournée par les requêtes Application.</summary>
public sealed record LicencieDto(
    string NumeroLicence,
    string Nom,
    string Prenom,
    string DateNaissance,
    string Sexe,
    string? UciId,
    string? Nip,
    string Nationalite,
    string Categorie,
    string Club,
    string? ClubCodeFFC);
