namespace DrareTo.Application.Reporting;

/// Temps intermediaire pour CLM equipe.
public sealed record TempsInter(TimeSpan? Temps, int? Rang);

/// Ligne du tableau de classement CLM equipe (F3) - Contre-la-montre.
/// Inclut MoyenneKmH quand disponible.
public sealed record LigneClassementClm(
    int Rang,
    int Dossard,
    string Nom,
    string Club,
    string UciId,
    string Categorie,
    string Serie,
    IReadOnlyList<TempsInter> Inters,
    TimeSpan Temps,
    TimeSpan Ecart,
    double? MoyenneKmH = null);

/// Ligne du tableau officieux generique (F1).
/// 10 colonnes.
public sealed record LigneOfficieuse(
    int Rang,
    int Dossard,
    string Puce,
    string Nom,
    string Club,
    string Categorie,
    string Serie,
    int Tours,
    string Temps,
    string Ecart);

/// Ligne du classement XLSX officiel (F2) - Format federal avec prenom.
/// 12 colonnes avec Prenom et NumeroLicence.
public sealed record LigneClassementXlsx(
    string Rang,
    int Dossard,
    string Nom,
    string Prenom,
    string Club,
    string UciId,
    string NumeroLicence,
    string Categorie,
    string Serie,
    string Temps,
    string Ecart,
    int ToursDeRetard);
