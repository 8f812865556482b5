using DrareTo.Domain.Entities;
namespace DrareTo.Application.Depart;

/// <summary>Types de grilles CX officielles.</summary>
public enum TypeGrilleCx
{
    /// <summary>
    /// Values start at 1, so the default 0 is not a valid grid type.
    /// </summary>
    HommesSeniorsU23 = 1, HommesU19, HommesU17, HommesU15,
    FemmesSeniorsU23, FemmesU19, FemmesU17, FemmesU15,
    /// <summary>Séries sans figure au ranking : 100 + rang fixe + dossard, pas de tri CX.</summary>
    SansRanking,
}

/// <summary>
/// Builds official CX start grids; each grid row holds CoureursParLigne riders.
/// </summary>
public interface IGrilleCxService
{
    /// <summary>Coureurs par ligne = nombre de colonnes des pendules Excel.</summary>
    const int CoureursParLigne = 8;

    Task<IReadOnlyList<GrilleCxLigne>> GetAsync(int courseId, CancellationToken ct = default);
    Task<bool> ExisteAsync(int courseId, CancellationToken ct = default);
    /// <summary>Génère/remplace la grille du type choisi (persistée dans la table GrillesCx).</summary>
    Task<GrilleCxConstruite> ConstruireAsync(int courseId, TypeGrilleCx type,
        CancellationToken ct = default);
    /// <summary>Réattribue les dossards périlleux (collision avec les numéros de ranking) selon
    /// le mode de la course. Retourne le nombre d'engagements modifiés.</summary>
    Task<int> ReattribuerDossardsAsync(int courseId, CancellationToken ct = default);
}
