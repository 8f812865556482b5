using DrareTo.Domain.Entities;

namespace DrareTo.Application;

/// <summary>
/// Libellés courts des catégories et séries, tirés du référentiel (<c>Abrev1</c>, à défaut
/// <c>Abrev2</c>) ; un libellé absent du référentiel reste tel quel.
/// </summary>
public sealed class AbreviationsReference
{
    private readonly Dictionary<string, string> _categories;
    private readonly Dictionary<string, string> _series;

    /// <summary>Aucune abréviation : les libellés longs restent.</summary>
    public static readonly AbreviationsReference Aucune = new(new(), new());

    private AbreviationsReference(Dictionary<string, string> categories, Dictionary<string, string> series)
    {
        _categories = categories;
        _series = series;
    }

    /// <summary>Les abréviations des catégories et séries du référentiel.</summary>
    public static AbreviationsReference Construire(
        IReadOnlyList<CategoriePossible> categories, IReadOnlyList<SeriePossible> series) => new(
        Indexer(categories.Select(c => (c.Nom, c.Abrev1, c.Abrev2))),
        Indexer(series.Select(s => (s.Nom, s.Abrev1, s.Abrev2))));

    /// <summary>Le libellé court de la catégorie ; rien pour une catégorie vide.</summary>
    public string? Categorie(string? libelle) => Chercher(_categories, libelle);

    /// <summary>Le libellé court de la série ; rien pour une série vide.</summary>
    public string? Serie(string? libelle) => Chercher(_series, libelle);

    /// <summary>Catégorie et série abrégées, jointes par « - » quand les deux sont posées.</summary>
    public string CategorieEtSerie(string? categorie, string? serie)
        => string.Join(" - ", new[] { Categorie(categorie), Serie(serie) }.Where(s => !string.IsNullOrWhiteSpace(s)));

    private static Dictionary<string, string> Indexer(IEnumerable<(string Nom, string? Abrev1, string? Abrev2)> source)
    {
        var table = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (nom, abrev1, abrev2) in source)
        {
            var abrev = !string.IsNullOrWhiteSpace(abrev1) ? abrev1 : abrev2;
            var cle = NormalisationTexte.Cle(nom);
            if (cle.Length > 0 && !string.IsNullOrWhiteSpace(abrev))
                table.TryAdd(cle, abrev.Trim());
        }
        return table;
    }

    private static string? Chercher(Dictionary<string, string> map, string? libelle)
    {
        if (string.IsNullOrWhiteSpace(libelle))
            return null;
        return map.TryGetValue(NormalisationTexte.Cle(libelle), out var abrev) ? abrev : libelle;
    }
}
