namespace DrareTo.Application.Reporting;

/// <summary>
/// Données de la :etiquetteTranspondeur — étiquette pour identifier le
/// transpondeur remis, une par transpondeur donné.
/// </summary>
public sealed record EtiquetteTranspondeur(
    int Dossard,
    string Nom,
    string Prenom,
    string Club,
    string Transpondeur);
