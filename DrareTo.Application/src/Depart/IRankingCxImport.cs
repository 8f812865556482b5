/*
 * Synchronously analyses a CX ranking file at a path; published entries are kept per ranking file
 * and can be read back or cleared.
 */
namespace DrareTo.Application.Depart;

public interface IRankingCxImport
{
    AnalyseRankingCx Analyser(string chemin);
    Task PublierAsync(FichierRankingCx fichier, IReadOnlyList<EntreeRankingCx> entrees,
        CancellationToken ct = default);
    Task<RankingPublie?> LirePublieAsync(FichierRankingCx fichier, CancellationToken ct = default);
    Task ViderAsync(FichierRankingCx fichier, CancellationToken ct = default);
}
