using DrareTo.Application.Reporting;

namespace DrareTo.Application.Classements;

/// <summary>
/// Combineur en mémoire du classement d'une course solo contre-la-montre classée au temps : les
/// coureurs, fournis dans l'ordre d'arrivée, reçoivent leur rang, et pour chaque intermédiaire le
/// <b>rang au temps de passage</b> est obtenu en classant par temps de passage au même point.
/// </summary>
/// <remarks>
/// Tout reste en mémoire : aucun accès à la base.
/// </remarks>
public static class ClassementClm
{
    /// <summary>Classe une épreuve CLM à partir des coureurs classables et de leur temps de passage.</summary>
    public static IReadOnlyList<LigneClassementClm> Classer(IReadOnlyList<CoureurClm> coureurs)
    {
        // An empty list returns early because coureurs[0] is read further down to get the winner's
        // time.
        if (coureurs.Count == 0)
        {
            return Array.Empty<LigneClassementClm>();
        }

        // Riders may have different numbers of splits, so the loop covers the longest list and
        // skips riders with no time at a given split.
        int nbInters = coureurs.Max(static c => c.Inters.Count);

        // Rang d'un coureur à un intermédiaire donné : classement par temps de passage ; en cas d'égalité,
        // on garde l'ordre d'arrivée (stable). Seuls les coureurs ayant franchi ce point sont classés.
        Dictionary<(int CoureurIndex, int Inter), int> rangs = [];
        for (int inter = 0; inter < nbInters; inter++)
        {
            List<(int Index, TimeSpan? Temps)> classes = [.. coureurs
                .Select((c, i) => (Index: i, Inter: inter >= c.Inters.Count ? null : c.Inters[inter]))
                .Where(static x => x.Inter.HasValue)
                .OrderBy(static x => x.Inter)
                .ThenBy(static x => x.Index)];

            for (int i = 0; i < classes.Count; i++)
            {
                // Ranks are 1-based and dense over riders timed at that split: with three riders
                // and one missing split 2, the other two get ranks 1 and 2 there.
                rangs[(classes[i].Index, inter)] = i + 1;
            }
        }

        // Time gaps are measured from the first rider in the input, so callers must pass riders in
        // finishing order.
        TimeSpan premier = coureurs[0].Temps;
        return coureurs
            .Select((c, i) => new LigneClassementClm(
                i + 1,
                c.Dossard,
                c.Nom,
                c.Club,
                c.UciId,
                c.Categorie,
                c.Serie,
                c.Inters.Select((t, k) => new TempsInter(t, t is null ? null : (rangs.GetValueOrDefault((i, k)) is { } r ? r : null))).ToList(),
                c.Temps,
                c.Temps - premier,
                c.MoyenneKmH))
            .ToList();
    }
}
