namespace DrareTo.Application.Reporting;

/// <summary>
/// Ligne d'un inscrit pour le :emargement — émargement de réception de
/// dossard (V-refonte.md §4-7).
/// </summary>
public sealed record EmargementLigne(
    int Dossard,
    string Nom,
    string Prenom,
    string Club,
    string UciId,
    string NumeroLicence,
    string Categorie,
    string Serie,
    bool Paye);
