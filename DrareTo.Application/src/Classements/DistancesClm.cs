using System.Globalization;
using DrareTo.Domain.Entities;

namespace DrareTo.Application.Classements;

/// <summary>
/// Distances des catégories et séries d'une épreuve — celles qui bornent les tours du capteur d'un
/// coureur de cette catégorie ou de cette série.
/// </summary>
public sealed class DistancesClm
{
    private readonly double _course;
    private readonly int _tours;
    private readonly Dictionary<string, double> _categories;
    private readonly Dictionary<string, double> _series;

    /// <summary>Aucune distance.</summary>
    public static readonly DistancesClm Aucune = new(0, 1, new(), new());

    private DistancesClm(double course, int tours, Dictionary<string, double> categories,
        Dictionary<string, double> series)
    {
        _course = course;
        // Lap counts of zero or less become one, which keeps the division in AuTour defined.
        _tours = Math.Max(1, tours);
        _categories = categories;
        _series = series;
    }

    /// <summary>Les distances de la course — la distance de chaque catégorie et série posée.</summary>
    public static DistancesClm Construire(Course course) => new(
        course.DistanceKm,
        course.NombreDeToursClm,
        Indexer(course.Categories.Select(c => (c.Libelle, c.DistanceKm))),
        Indexer(course.Series.Select(s => (s.Libelle, s.DistanceKm))));

    /// <summary>Le kilomètre accompli au tour donné — le plafond du capteur d'un coureur.</summary>
    /// <remarks>
    /// Borné sur la catégorie du coureur, à défaut sur sa série, à défaut sur la course.
    /// </remarks>
    /// <returns>Le kilomètre, ou rien quand la distance est inconnue — le capteur n'est alors pas borné.</returns>
    public double? AuTour(int tour, string categorie, string serie)
        => Totale(categorie, serie) is { } total
            ? total * Math.Clamp(tour, 1, _tours) / _tours
            : null;

    /// <summary>
    /// La distance du coureur — celle de sa catégorie, à défaut de sa série, à défaut de la course ;
    /// rien quand aucune n'est connue.
    /// </summary>
    public double? Totale(string categorie, string serie)
        => Chercher(_categories, categorie)
           ?? Chercher(_series, serie)
           ?? (_course > 0 ? _course : (double?)null);

    /// <summary>
    /// Labels that normalise to an empty key and distances that are null, zero or negative are left
    /// out, so they fall through to the next level.
    /// </summary>
    private static Dictionary<string, double> Indexer(IEnumerable<(string Libelle, double? Km)> source)
    {
        // La première distance d'un libellé gagne
        var table = new Dictionary<string, double>(StringComparer.Ordinal);
        foreach (var (libelle, km) in source)
        {
            // Keys are normalised here and again in Chercher, so both sides must use the same
            // normalisation for a lookup to hit.
            var cle = NormalisationTexte.Cle(libelle);
            if (cle.Length > 0 && km is > 0)
                table.TryAdd(cle, km.Value);
        }
        return table;
    }

    /// <summary>
    /// An empty table or a null label returns null without normalising.
    /// </summary>
    private static double? Chercher(Dictionary<string, double> map, string? libelle)
        => map.Count > 0 && libelle is not null
           && map.TryGetValue(NormalisationTexte.Cle(libelle), out var km)
            ? km
            : null;
}

/// <summary>Vitesse moyenne en km/h.</summary>
public static class VitesseMoyenne
{
    /// <summary>Kilomètres par heure, sur le temps mesuré.</summary>
    /// <returns>Rien quand la distance manque ou que le temps est nul — nulle vitesse à afficher.</returns>
    public static double? KmH(double? distanceKm, TimeSpan temps)
        => distanceKm is > 0 && temps > TimeSpan.Zero
            ? distanceKm.Value / temps.TotalHours
            : null;

    /// <summary>Une vitesse affichable — un nombre à deux décimales.</summary>
    /// <returns>Chaîne vide quand la vitesse est inconnue.</returns>
    public static string Formater(double? kmH)
        => kmH is { } valeur
            ? valeur.ToString("0.00", CultureInfo.InvariantCulture)
            : string.Empty;
}

/// <summary>Un coureur chronométré en CLM — ses temps intermédiaires, son temps et sa vitesse moyenne.</summary>
public sealed record CoureurClm(
    int Dossard,
    string? Nom,
    string? Club,
    string? UciId,
    string? Categorie,
    string? Serie,
    IReadOnlyList<TimeSpan?> Inters,
    TimeSpan Temps,
    double? MoyenneKmH);

/// <summary>Une section du classement CLM — son titre, ses lignes classées et ses hors classés.</summary>
public sealed record SectionClassementClm(
    string? Titre,
    IReadOnlyList<Reporting.LigneClassementClm> Lignes,
    IReadOnlyList<CoureurArrivee> HorsClasses);
