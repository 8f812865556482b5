namespace DrareTo.Application.Sync;

/// <summary>API REST du serveur central `api/v1`.</summary>
public interface IClubsServerApi
{
    /// <summary>Clubs organisateurs de l'année en cours, tous comités (actifs seulement, filtre serveur).</summary>
    Task<IReadOnlyList<ClubOrganisateurDto>> GetClubsOrganisateursAsync(CancellationToken ct = default);
    /// <summary>Catégories possibles, clôturées (table alimentée uniquement par le serveur central).</summary>
    Task<IReadOnlyList<CategorieDto>> GetCategoriesAsync(CancellationToken ct = default);
    /// <summary>
    /// Reference series, read from the central server and cached locally.
    /// </summary>
    Task<IReadOnlyList<SerieDto>> GetSeriesAsync(CancellationToken ct = default);
    /// <summary>
    /// Prize grids served by the central server.
    /// </summary>
    Task<IReadOnlyList<GrilleDto>> GetGrillesAsync(CancellationToken ct = default);
    /// <summary>
    /// Federation prices, cached locally like the other reference tables.
    /// </summary>
    Task<IReadOnlyList<PrixDto>> GetPrixFederationAsync(CancellationToken ct = default);

    /// <summary>Licenciés du serveur central modifiés depuis `depuis` (null = tous) — B4, flux auto.</summary>
    Task<IReadOnlyList<LicencieCentralDto>> GetLicenciesAsync(DateTimeOffset? depuis = null, CancellationToken ct = default);

    /// <summary>Pousse les licenciés au serveur central (UPSERT sur l'identifiant UCI) — B4, flux auto.
    /// Renvoie le nombre de lignes insérées/mises à jour côté serveur.</summary>
    Task<int> PousserLicenciesAsync(IReadOnlyList<LicencieCentralDto> licencies, CancellationToken ct = default);
}
