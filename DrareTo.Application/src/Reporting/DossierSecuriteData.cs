namespace DrareTo.Application.Reporting;

/// <summary>
/// Données du :dossierSecurite (liste des officiels de course et distances,
/// V-refonte.md §4-3).
/// </summary>
public sealed record DossierSecuriteData(
    double DistanceKm,
    double DistanceTourKm,
    int NombreDeTours,
    IReadOnlyList<OfficielLigne> Officiels);
