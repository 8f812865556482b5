using DrareTo.Application.Imports;

namespace DrareTo.Application.Engagements;

/// <summary>Résultat du contrôle d'éligibilité (catégories et séries autorisées par la course).</summary>
public sealed record EligibiliteResultat(bool Eligible, string? Avertissement);

/// <summary>Contrôle pur des catégories et séries d'un coureur au regard des listes autorisées par une course.</summary>
public static class ControleEligibilite
{
    /// <summary>
    /// Éligible si chaque restriction (catégories, séries) autorisée par la course contient la valeur du coureur.
    /// Une liste vide ou une valeur du coureur absente n'entraînent aucune restriction pour ce critère.
    /// </summary>
    public static EligibiliteResultat Verifier(IReadOnlyCollection<string> categoriesCourse,
        IReadOnlyCollection<string> seriesCourse, string? categorieCoureur, string? serieCoureur)
    {
        var motifs = new List<string>();
        // A blank rider value or an empty course list skips the criterion, so a rider with no
        // category is always eligible on that criterion.
        if (categoriesCourse.Count > 0 && !string.IsNullOrWhiteSpace(categorieCoureur)
            && !Contient(categoriesCourse, categorieCoureur))
            motifs.Add($"catégorie « {categorieCoureur.Trim()} » non autorisée");
        if (seriesCourse.Count > 0 && !string.IsNullOrWhiteSpace(serieCoureur)
            && !Contient(seriesCourse, serieCoureur))
            motifs.Add($"série « {serieCoureur.Trim()} » non autorisée");
        // Both reasons are collected before returning, so the warning can name the category and
        // the series together.
        return motifs.Count == 0
            ? new EligibiliteResultat(true, null)
            : new EligibiliteResultat(false, "Coureur non éligible : " + string.Join(" ; ", motifs) + ".");
    }

    private static bool Contient(IReadOnlyCollection<string> liste, string valeur)
        => liste.Any(x => string.Equals(x?.Trim(), valeur.Trim(), StringComparison.OrdinalIgnoreCase));
}
