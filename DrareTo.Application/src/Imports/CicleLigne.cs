namespace DrareTo.Application.Imports;

/// <summary>
/// Ligne brute d'un bloc <c>le_top_engage</c> ou <c>le_top_complement</c> après application du
/// schéma de transposition (voir [docs/cicle-format.md](../../../docs/cicle-format.md) §3–§4).
/// </summary>
/// <remarks>
/// Les deux blocs embarqués portent le même schéma, donc le même record sert pour les deux listes ;
/// la différence de sens (engagé / complément de résultats) tient au bloc d'origine, pas au type.
///
/// Les valeurs sont conservées telles qu'extraites : aucune transformation n'est faite ici.
/// Notamment <c>Sexe</c> reste un <see cref="string"/> — le domaine distingue un <c>enum Sexe</c>,
/// et c'est au service d'application de faire la correspondance (et de traiter la valeur absente),
/// pas à l'analyse syntaxique.
/// </remarks>
public sealed record CicleLigne(
    int Rang,
    int Dossard,
    string UciId,
    string NumeroLicence,
    string Nom,
    string Prenom,
    string Club,
    string Categorie,
    string Serie
);
