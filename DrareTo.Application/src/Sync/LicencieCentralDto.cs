/*
 * Immutable record whose four leading strings are non-nullable, whose later fields are nullable,
 * and where MisAJourLe defaults to null when it is omitted.
 */
namespace DrareTo.Application.Sync;

public sealed record LicencieCentralDto(
    string UciId,
    string NumeroLicence,
    string Nom,
    string Prenom,
    DateOnly? DateNaissance,
    string? Sexe,
    string? Nationalite,
    string? Categorie,
    string? Club,
    DateTimeOffset? MisAJourLe = null);
