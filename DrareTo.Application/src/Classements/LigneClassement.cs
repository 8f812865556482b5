namespace DrareTo.Application.Classements;

/// <summary>
/// Une ligne de classement : un coureur, son rang (1 = premier), et son écart au leader du groupe.
/// </summary>
public sealed record LigneClassement(int Rang, CoureurArrivee Coureur, TimeSpan Ecart, int EcartTours);

/// <summary>
/// Un groupement de lignes de classement sous une même clé.
/// </summary>
/// <param name="Cle">Clé du groupe — sert aussi de clé d'en-tête dans la liste.</param>
/// <param name="Lignes">Lignes du groupe.</param>
public sealed record GroupeClassement(string Cle, IReadOnlyList<LigneClassement> Lignes);

/// <summary>
/// Ligne du classement par équipes.
/// </summary>
/// <param name="Rang">Rang de l'équipe (1 = vainqueur).</param>
/// <param name="Club">Nom du club (clé de regroupement).</param>
/// <param name="TotalPoints">Points cumulés des coureurs retenus.</param>
/// <param name="TotalTemps">Somme des chronos des coureurs retenus.</param>
/// <param name="Coureurs">Les lignes retenues pour le calcul.</param>
public sealed record LigneClassementEquipe(
    int Rang,
    string Club,
    int TotalPoints,
    TimeSpan TotalTemps,
    IReadOnlyList<LigneClassement> Coureurs);
