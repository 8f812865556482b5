using DrareTo.Domain.Enums;
namespace DrareTo.Application.Classements;
/// <summary>
/// Opérations pures sur l'arrivée fusionnée d'un classement. L'arrivée = coureurs
/// ayant un résultat d'étape (toutes catégories confondues, dossard inclus).
/// </summary>
public static class MoteurClassement
{
    /// <summary>
    /// Only starters and classified riders enter a ranking; DNS, DNF, DSQ and OTL riders are always
    /// filtered out before ranks are assigned.
    /// </summary>
    public static bool EstClassable(StatutCoureur statut) => statut is StatutCoureur.EnCourse or StatutCoureur.Classe;

    /// <summary>
    /// Classifiable statuses map to an empty code, so a report can print the code column blank for
    /// ranked riders.
    /// </summary>
    public static string CodeStatut(StatutCoureur statut) => statut switch
    {
        StatutCoureur.NonPartant => "DNS",
        StatutCoureur.Abandon => "DNF",
        StatutCoureur.HorsCourse => "DSQ",
        StatutCoureur.HorsDelais => "OTL",
        _ => string.Empty,
    };

    /// <summary>Ordre d'affichage pour les non-classés : CliP (OTL) → DNS → DNF → DSQ.</summary>
    public static int OrdreStatut(StatutCoureur statut) => statut switch
    {
        StatutCoureur.HorsDelais => 0,
        StatutCoureur.NonPartant => 1,
        StatutCoureur.Abandon => 2,
        StatutCoureur.HorsCourse => 3,
        _ => 4,
    };

    /// <summary>
    /// Classe l'arrivée de l'épreuve reine. Temps rapportés à ce premier :
    /// même nombre de tours ⇒ temps réel ; sinon 0'00"00 et tours de retard.
    /// L'ordre de classement est l'ordre d'arrivée.
    /// </summary>
    public static IReadOnlyList<LigneClassement> ClasserSelonArrivee(IEnumerable<CoureurArrivee> coureurs)
    {
        // Rank follows finishing order alone, so a rider with fewer laps can still rank ahead if
        // they crossed the line earlier.
        var arrivee = coureurs.Where(c => EstClassable(c.Statut)).OrderBy(c => c.OrdreArrivee).ToList();
        // An empty or all-unclassified field yields an empty list rather than failing on the
        // missing leader.
        if (arrivee.Count == 0) return Array.Empty<LigneClassement>();

        var premier = arrivee[0];
        var lignes = new List<LigneClassement>(arrivee.Count);
        for (var i = 0; i < arrivee.Count; i++)
        {
            var c = arrivee[i];
            // Clamped at zero because the leader by finishing order may have fewer laps than a
            // later rider; that rider then gets a real time gap, possibly negative.
            var retard = Math.Max(0, premier.Tours - c.Tours);
            // A rider one lap down gets a zero gap, not their time difference: leader 12 laps,
            // rider 11 laps gives gap 0 and 1 lap behind.
            var ecart = retard > 0 ? TimeSpan.Zero : c.Temps - premier.Temps;
            lignes.Add(new LigneClassement(i + 1, c, ecart, retard));
        }
        return lignes;
    }

    /// <summary>
    /// Classe par tours décroissants puis temps croissants. Temps rapportés au
    /// premier si même nombre de tours ; sinon écart nul et tours de retard.
    /// </summary>
    public static IReadOnlyList<LigneClassement> ClasserParToursPuisTemps(IEnumerable<CoureurArrivee> coureurs)
    {
        // Finishing order breaks ties in equal laps and time, so the result is deterministic.
        var arrivee = coureurs.Where(c => EstClassable(c.Statut))
            .OrderByDescending(c => c.Tours).ThenBy(c => c.Temps).ThenBy(c => c.OrdreArrivee)
            .ToList();
        if (arrivee.Count == 0) return Array.Empty<LigneClassement>();

        var premier = arrivee[0];
        var lignes = new List<LigneClassement>(arrivee.Count);
        for (var i = 0; i < arrivee.Count; i++)
        {
            var c = arrivee[i];
            // The leader always has the most laps here, so the laps-behind value is never
            // negative.
            var memeTours = c.Tours == premier.Tours;
            var ecart = memeTours ? c.Temps - premier.Temps : TimeSpan.Zero;
            var retard = memeTours ? 0 : premier.Tours - c.Tours;
            lignes.Add(new LigneClassement(i + 1, c, ecart, retard));
        }
        return lignes;
    }

    public static IReadOnlyList<GroupeClassement> RegrouperParCategorie(IEnumerable<LigneClassement> scratch)
        => Regrouper(scratch, l => l.Coureur.Categorie);

    public static IReadOnlyList<GroupeClassement> RegrouperParSerie(IEnumerable<LigneClassement> scratch)
        => Regrouper(scratch, l => l.Coureur.Serie);

    /// <summary>
    /// Riders with a blank key are left out of every group. Groups are sorted by key ignoring case,
    /// but grouping itself is case-sensitive, so "Cadet" and "cadet" form two groups. Within a
    /// group, ranks are renumbered 1..n in scratch order.
    /// </summary>
    private static IReadOnlyList<GroupeClassement> Regrouper(
        IEnumerable<LigneClassement> scratch, Func<LigneClassement, string> cle)
        => scratch.Where(l => !string.IsNullOrWhiteSpace(cle(l)))
            .GroupBy(l => cle(l))
            .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase)
            .Select(g => new GroupeClassement(
                g.Key,
                g.OrderBy(l => l.Rang).ToList()
                    .Select((l, i) => l with { Rang = i + 1 }).ToList()))
            .ToList();

    private sealed record AgregatEquipe(string Club, IReadOnlyList<LigneClassement> Retenus,
        int Points, TimeSpan Temps, IReadOnlyList<int> Places);

    // Départage des équipes : places comparées une à une, puis nombre de places.
    private sealed class PlacesComparer : IComparer<IReadOnlyList<int>>
    {
        public static readonly PlacesComparer Instance = new();
        /// <summary>
        /// Shorter lists win when all shared places are equal; for example [1,4] beats [1,4,9].
        /// </summary>
        public int Compare(IReadOnlyList<int>? x, IReadOnlyList<int>? y)
        {
            if (x is null || y is null) return 0;
            var n = Math.Min(x.Count, y.Count);
            for (var i = 0; i < n; i++)
            {
                var c = x[i].CompareTo(y[i]);
                if (c != 0) return c;
            }
            return x.Count.CompareTo(y.Count);
        }
    }

    /// <summary>
    /// Classement par équipes clubs : regroupe le scratch par club et retient
    /// les <paramref name="nbCoureurs"/> premiers de chaque club (club ignoré si
    /// effectif insuffisant). Mode points : somme des places ;
    /// sinon somme des temps. Départage : les places.
    /// </summary>
    public static IReadOnlyList<LigneClassementEquipe> ClasserEquipe(
        IEnumerable<LigneClassement> scratch, ModeEquipe mode, int nbCoureurs)
    {
        // Zero or negative team size throws instead of silently ranking every club.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(nbCoureurs);

        var agregats = scratch
            .Where(l => !string.IsNullOrWhiteSpace(l.Coureur.Club))
            .GroupBy(l => NormalisationTexte.Cle(l.Coureur.Club), StringComparer.Ordinal)
            .Where(g => g.Count() >= nbCoureurs)
            .Select(g =>
            {
                var retenus = g.OrderBy(l => l.Rang).Take(nbCoureurs).ToList();
                var club = retenus[0].Coureur.Club;                       // libellé tel que saisi
                // Points are the sum of scratch places: places 2, 5 and 9 give 16 points, lower
                // being better.
                var points = retenus.Sum(l => l.Rang);
                var temps = retenus.Aggregate(TimeSpan.Zero, (acc, l) => acc + l.Coureur.Temps);
                IReadOnlyList<int> places = [.. retenus.Select(l => l.Rang)];
                return new AgregatEquipe(club, retenus, points, temps, places);
            })
            .ToList();

        // Teams tied on points or time are separated by their best individual places in order.
        var ordonnees = (mode == ModeEquipe.Points
                ? agregats.OrderBy(e => e.Points)
                : agregats.OrderBy(e => e.Temps))
            .ThenBy(e => e.Places, PlacesComparer.Instance)
            .ToList();

        var lignes = new List<LigneClassementEquipe>(ordonnees.Count);
        for (var i = 0; i < ordonnees.Count; i++)
        {
            var e = ordonnees[i];
            lignes.Add(new LigneClassementEquipe(i + 1, e.Club, e.Points, e.Temps, e.Retenus));
        }
        return lignes;
    }
}
