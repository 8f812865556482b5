using System.Security.Cryptography;
using System.Text;
using DrareTo.Domain.Entities;

namespace DrareTo.Application.Depart;

/// <summary>Une grille de cyclo-cross construite.</summary>
public sealed record GrilleCxConstruite(
    IReadOnlyList<GrilleCxLigne> Lignes,
    DateTime? RankingHorsLigneDu,
    bool RankingAbsent = false);

/// <summary>Un départ pendulaire : heure, dossard, coureur et club.</summary>
public sealed record DepartPendule(TimeSpan Heure, int Dossard, string NomCoureur, string Club);

/// <summary>Un fichier publié sur le tableau des rankings.</summary>
public sealed record FichierRankingCx(string Libelle, string NomFichier, bool EstUci);

/// <summary>Un coureur dans un tableau des rankings : son rang, sa licence et ses points.</summary>
public sealed record EntreeRankingCx(int Rang, string UciId, string Nom, string Points);

/// <summary>
/// Le résultat de l'analyse d'un ranking, avant toute correspondance.
/// </summary>
public sealed record AnalyseRankingCx(
    IReadOnlyList<EntreeRankingCx> Entrees,
    int LignesIgnorees,
    IReadOnlyList<string> Alertes);

/// <summary>Les rankings publiés par la FPC, le mot de passe et les noms de fichiers.</summary>
public static class RankingCx
{
    /// <summary>
    /// Les huit tableaux régionaux et les deux tableaux seniors UCI, dans l'ordre d'affichage du tableau.
    /// </summary>
    public static IReadOnlyList<FichierRankingCx> Fichiers { get; } =
    [
        new("Hommes seniors / U23", NomFichierRegional(TypeGrilleCx.HommesSeniorsU23), EstUci: false),
        new("Hommes U19", NomFichierRegional(TypeGrilleCx.HommesU19), EstUci: false),
        new("Hommes U17", NomFichierRegional(TypeGrilleCx.HommesU17), EstUci: false),
        new("Hommes U15", NomFichierRegional(TypeGrilleCx.HommesU15), EstUci: false),
        new("Femmes seniors / U23", NomFichierRegional(TypeGrilleCx.FemmesSeniorsU23), EstUci: false),
        new("Femmes U19", NomFichierRegional(TypeGrilleCx.FemmesU19), EstUci: false),
        new("Femmes U17", NomFichierRegional(TypeGrilleCx.FemmesU17), EstUci: false),
        new("Femmes U15", NomFichierRegional(TypeGrilleCx.FemmesU15), EstUci: false),
        new("UCI hommes seniors / U23", NomFichierUci(TypeGrilleCx.HommesSeniorsU23)!, EstUci: true),
        new("UCI femmes seniors / U23", NomFichierUci(TypeGrilleCx.FemmesSeniorsU23)!, EstUci: true),
    ];

    // Seul le condensé SHA-256 figure dans le programme, jamais le mot de passe lui-même.
    private static readonly byte[] EmpreinteMotDePasse =
        Convert.FromHexString("04ab43114b6da4c2f06adb564bc42e46d63d157fd705e30f537fe29b2ab34ab8");

    /// <summary>Noms des fichiers régionaux sur la FPC.</summary>
    public static string NomFichierRegional(TypeGrilleCx type) => type switch
    {
        TypeGrilleCx.HommesSeniorsU23 => "grille_hommes_seniors.xlsx",
        TypeGrilleCx.HommesU19 => "grille_hommes_u19.xlsx",
        TypeGrilleCx.HommesU17 => "grille_hommes_u17.xlsx",
        TypeGrilleCx.HommesU15 => "grille_hommes_u15.xlsx",
        TypeGrilleCx.FemmesSeniorsU23 => "grille_femmes_seniors.xlsx",
        TypeGrilleCx.FemmesU19 => "grille_femmes_u19.xlsx",
        TypeGrilleCx.FemmesU17 => "grille_femmes_u17.xlsx",
        TypeGrilleCx.FemmesU15 => "grille_femmes_u15.xlsx",
        _ => throw new ArgumentOutOfRangeException(nameof(type)),
    };

    /// <summary>Noms des seuls tableaux UCI seniors que la FPC publie ; <c>null</c> pour toute autre catégorie.</summary>
    public static string? NomFichierUci(TypeGrilleCx type) => type switch
    {
        TypeGrilleCx.HommesSeniorsU23 => "IndividualRanking.xlsx",
        TypeGrilleCx.FemmesSeniorsU23 => "IndividualRanking_F.xlsx",
        _ => null,
    };

    /// <summary>Vrai si <paramref name="motDePasse"/> ouvre les tableaux.</summary>
    public static bool MotDePasseValide(string? motDePasse)
    {
        // Null and empty are refused before hashing, so an empty input never reaches the
        // comparison.
        if (string.IsNullOrEmpty(motDePasse)) { return false; }
        // The UTF-8 bytes are hashed and compared in constant time against the stored SHA-256
        // digest, so the timing does not show how many bytes match.
        return CryptographicOperations.FixedTimeEquals(
            SHA256.HashData(Encoding.UTF8.GetBytes(motDePasse)), EmpreinteMotDePasse);
    }
}
