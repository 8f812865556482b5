using DrareTo.Domain.Entities;

namespace DrareTo.Application.Depart;

/// <summary>
/// Décalages de départ appliqués au temps d'antenne : par catégorie puis par série, recherche insensible à la casse,
/// aux accents et aux espaces superflues. Construction statique depuis la fiche de la course.
/// </summary>
public sealed class DecalagesDepart
{
    /// <summary>
    /// Shared empty instance: both dictionaries are empty, so Existent is false and Pour always
    /// returns zero.
    /// </summary>
    public static readonly DecalagesDepart Aucun = new([], []);

    private readonly Dictionary<string, int> _categories;
    private readonly Dictionary<string, int> _series;

    private DecalagesDepart(Dictionary<string, int> categories, Dictionary<string, int> series)
    {
        _categories = categories;
        _series = series;
    }

    /// <summary>Construit les décalages depuis les catégories et séries de la course (clé normalisée, libellés vides et décalages nuls ignorés).</summary>
    public static DecalagesDepart Construire(IEnumerable<CategorieCourse> categories, IEnumerable<SerieCourse> series)
        => new(Indexer(categories.Select(c => (c.Libelle, c.DecalageSecondes))),
               Indexer(series.Select(s => (s.Libelle, s.DecalageSecondes))));

    /// <summary>Vrai si au moins un décalage non nul existe (sinon le temps d'antenne est retenu tel quel).</summary>
    public bool Existent => _categories.Count > 0 || _series.Count > 0;

    /// <summary>Décalage combiné pour une catégorie et une série ; <see cref="TimeSpan.Zero"/> si inconnues.</summary>
    public TimeSpan Pour(string? categorie, string? serie)
        => TimeSpan.FromSeconds(Secondes(_categories, categorie) + Secondes(_series, serie));

    /// <summary>Temps de départ = temps d'antenne + décalage, plancher à zéro.</summary>
    public TimeSpan Appliquer(TimeSpan tempsDecodeur, string? categorie, string? serie)
    {
        var total = tempsDecodeur + Pour(categorie, serie);
        // A negative offset larger than the antenna time would give a negative start, so it is
        // clamped; for example 10 s with -30 s gives 0.
        return total < TimeSpan.Zero ? TimeSpan.Zero : total;
    }

    private static Dictionary<string, int> Indexer(IEnumerable<(string? Libelle, int Secondes)> source)
    {
        var index = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var (libelle, secondes) in source)
        {
            var cle = NormalisationTexte.Cle(libelle);
            // Zero offsets are not stored so that Existent reflects only real offsets; on
            // duplicate normalised labels the first one wins.
            if (cle.Length > 0 && secondes != 0)
                index.TryAdd(cle, secondes);
        }
        return index;
    }

    private static int Secondes(Dictionary<string, int> map, string? libelle)
        => map.Count > 0 && libelle is not null && map.TryGetValue(NormalisationTexte.Cle(libelle), out var s) ? s : 0;
}
