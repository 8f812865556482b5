namespace DrareTo.Application.Licencies;

/// <summary>Licencié tel que publié au répertoire central, prêt à fusionner (section 4.4).</summary>
public sealed record LicencieCentral(
    string UciId,
    string NumeroLicence,
    string Nom,
    string Prenom,
    DateOnly? DateNaissance,
    string? Sexe,
    string? Nationalite,
    string? Categorie,
    string? Club);
