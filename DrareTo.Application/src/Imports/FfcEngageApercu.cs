namespace DrareTo.Application.Imports;

/// <summary>
/// Ce qu'un import CICLE permet de renseigner sur la fiche d'un coureur déjà connu
/// (<c>ConsulterFicheCoureurs</c>), rapporté aux données persistées.
/// </summary>
/// <remarks>
/// Un <c>Coureur</c> persiste des noms/prénoms en casse normalisée (<see cref="DrareTo.Domain.Coureur"/>),
/// alors que le fichier arrive généralement en capitales.
///
/// Le coureur lui-même n'est jamais exposé : l'application s'appuie sur le port
/// <see cref="IWorkspaceCourseRepository.ConsulterFicheCoureurs"/>, dont le modèle Razor n'a pas
/// vocation à connaître les types bruts du domaine.
/// </remarks>
public sealed record FfcEngageApercu(
    string Nom,
    string Prenom,
    string Club,
    string LicenceFfc,
    string UciId,
    string CategorieImport,
    int? Age,
    string? Sexe,
    decimal? Montant);
