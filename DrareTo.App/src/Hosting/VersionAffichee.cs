using System;
using System.Linq;
using System.Reflection;

namespace DrareTo.App.Hosting;

/// <summary>
/// Convertit un numéro de version en format d'affichage <c>YYYY-MM.JJ</c>.
/// </summary>
internal static class VersionAffichee
{
    /// <summary><c>Major.Minor.Build</c> → <c>YYYY-MM.JJ</c>.</summary>
    public static string Formater(Version? version)
    {
        // A missing version shows as a dash rather than an empty string.
        if (version is null)
        {
            return "—";
        }

        // Build is -1 when only two parts are set, so it is clamped to 0. For example, 2024.3.7
        // gives "2024-03.07" and 2024.3 gives "2024-03.00".
        return $"{version.Major:D4}-{version.Minor:D2}.{Math.Max(version.Build, 0):D2}";
    }

    /// <summary>Version SemVer → <c>YYYY-MM.JJ</c> ; le texte d'origine s'il n'est pas numérique.</summary>
    public static string Formater(string? semver)
    {
        if (string.IsNullOrWhiteSpace(semver))
        {
            return "—";
        }

        // Prerelease and build-metadata suffixes are removed before parsing, so
        // "2024.3.7-beta+abc" is read as "2024.3.7".
        var numerique = semver.Split(['-', '+'])[0];
        var segments = numerique.Split('.');
        if (!int.TryParse(segments.ElementAtOrDefault(0), out var major)
            || !int.TryParse(segments.ElementAtOrDefault(1), out var minor))
        {
            // Text whose first two segments are not integers is shown unchanged rather than partly
            // formatted.
            return semver;
        }

        // A missing or non-numeric third segment becomes 0. For example, "2024.11" gives
        // "2024-11.00".
        var jour = int.TryParse(segments.ElementAtOrDefault(2), out var b) ? b : 0;
        return $"{major:D4}-{minor:D2}.{jour:D2}";
    }

    /// <summary>Version du binaire déployé (assembly de l'exécutable).</summary>
    public static string Courante() => Formater(Assembly.GetExecutingAssembly().GetName().Version);
}
