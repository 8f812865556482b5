using System.Globalization;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Ligne du chronométrage en direct d'un coureur encore en course : heure de départ et
/// nombre de tours faits sur le nombre attendu.
/// </summary>
/// <param name="EngagementId">Identifiant de l'engagement</param>
/// <param name="Dossard">Numéro de dossard</param>
/// <param name="NomComplet">Nom et prénom du coureur</param>
/// <param name="Club">Club du coureur, ou vide si non renseigné</param>
/// <param name="HeureDepart">Heure de départ, ou <see langword="null"/> si non attribuée</param>
/// <param name="PassagesFaits">Nombre de tours déjà comptabilisés pour ce coureur</param>
/// <param name="NombreDeTours">Nombre de tours attendu, 1 par défaut</param>
public sealed record ClmEnCourse(
    int EngagementId,
    int Dossard,
    string NomComplet,
    string Club,
    TimeSpan? HeureDepart,
    int PassagesFaits,
    int NombreDeTours = 1)
{
    /// <summary>
    /// Heure de départ au format <c>hh:mm:ss</c> en formatage invariant, ou vide si non
    /// attribuée.
    /// </summary>
    public string HeureAffichee =>
        HeureDepart?.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture) ?? string.Empty;

    /// <summary>
    /// Progression <c>passages/tours</c> (ex. <c>7/12</c>), ou vide quand un seul tour est
    /// attendu.
    /// </summary>
    public string PassagesAffiches =>
        NombreDeTours <= 1 ? string.Empty : $"{PassagesFaits}/{NombreDeTours}";
}
