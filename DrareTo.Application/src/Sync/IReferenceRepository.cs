using DrareTo.Domain.Entities;

namespace DrareTo.Application.Sync;

/// <summary>Cache local des référentiels (catégories, séries, prix, grilles).
/// **Lecture seule depuis la V5 — plus jamais d'écriture pour ces 4 tables** (le client n'en a
/// même plus l'UI, cf. .AVALONIA_MIGRATION.md §8.C2) : l'interface garde les opérations d'écriture (locales
/// ou serveur) le temps de leurs derniers appelants hors refonte V5, mais la synchro automatique
/// (SynchroReferentiels) ne les utilise plus que pour `GetX`.
/// **Doc corrigée** : les `Save*Locale`/`DeleteLocale` n'ont *jamais* été remplacées en V5 —
/// seuls les `UpsertX` (synchro serveur) sont intégralement bipolaires (locales ou serveur).</summary>
public interface IReferenceRepository
{
    // Écriture — UPSERT idempotent, renvoie (inséré, mis à jour). Dépréciés V5, encore utilisés en interne.
    Task<(int inserees, int misAJour)> UpsertCategoriesAsync(IReadOnlyCollection<CategoriePossible> items, CancellationToken ct = default);
    /// <summary>
    /// Idempotent upsert: sending the same items again only counts updates.
    /// </summary>
    Task<(int inserees, int misAJour)> UpsertSeriesAsync(IReadOnlyCollection<SeriePossible> items, CancellationToken ct = default);
    /// <summary>Grilles FFC uniquement (Type='FFC') ; les grilles manuelles (Type='MAN') ne sont pas Upsertables.</summary>
    Task<(int inserees, int misAJour)> UpsertGrillesAsync(IReadOnlyCollection<GrilleDePrixFfc> items, CancellationToken ct = default);
    /// <summary>
    /// Upsert returns how many rows were inserted and how many were updated.
    /// </summary>
    Task<(int inserees, int misAJour)> UpsertPrixAsync(IReadOnlyCollection<PrixFederation> items, CancellationToken ct = default);

    // Lecture
    Task<IReadOnlyList<CategoriePossible>> GetCategoriesAsync(CancellationToken ct = default);
    /// <summary>
    /// Read from the local cache, so it works without the server.
    /// </summary>
    Task<IReadOnlyList<SeriePossible>> GetSeriesAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns both FFC grids and manual ones.
    /// </summary>
    Task<IReadOnlyList<GrilleDePrixFfc>> GetGrillesAsync(CancellationToken ct = default);
    /// <summary>
    /// Local cache of federation prices.
    /// </summary>
    Task<IReadOnlyList<PrixFederation>> GetPrixAsync(CancellationToken ct = default);

    // Saisie locale (indépendante du serveur)
    Task SaveCategorieLocaleAsync(CategoriePossible c, CancellationToken ct = default);
    /// <summary>
    /// Local entry, independent of the server; no longer offered in the UI since V5.
    /// </summary>
    Task SaveSerieLocaleAsync(SeriePossible s, CancellationToken ct = default);
    /// <summary>
    /// Removes a locally entered category by id.
    /// </summary>
    Task DeleteCategorieLocaleAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Removes a locally entered series by id.
    /// </summary>
    Task DeleteSerieLocaleAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Local grid save, separate from the FFC grids that only the upsert writes.
    /// </summary>
    Task SaveGrilleLocaleAsync(GrilleDePrixFfc g, CancellationToken ct = default);
    /// <summary>
    /// Removes a grid by id from the local cache.
    /// </summary>
    Task DeleteGrilleLocaleAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Local entry of a price, without going through the server.
    /// </summary>
    Task SavePrixLocalAsync(PrixFederation p, CancellationToken ct = default);
    /// <summary>
    /// Removes a price by id from the local cache.
    /// </summary>
    Task DeletePrixLocalAsync(int id, CancellationToken ct = default);
}
