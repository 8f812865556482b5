using System.Text.RegularExpressions;

using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;

namespace DrareTo.Application.Reporting;

/// <summary>
/// Répartition des droits de course et des commandes « accès internet »
/// (effectifs et tarifs par type de coureur).
/// </summary>
public sealed record RepartitionDroits(
    int U1517, int U19Sen, int Access, int Ecoles,
    int InternetU1517, int InternetU19Sen, int InternetEcoles,
    decimal? TarifU1517, decimal? TarifU19Sen, decimal? TarifEcoles)
{
    /// <summary>Tarif par défaut d'un accès internet « 15-17 ans ».</summary>
    public const decimal TarifU1517ParDefaut = 7.50m;

    private static readonly Regex CategorieEcole =
        new(@"\bu(7|9|11|13)\b", RegexOptions.Compiled);

    private enum Ligne { U1517, U19Sen, Access, Ecoles }

    /// <summary>Calcule la répartition à partir des engagements validés.</summary>
    public static RepartitionDroits Calculer(IReadOnlyCollection<Engagement> engages, TypeCourse type)
    {
        // The line is computed once per entry and shared by the counts and the internet figures.
        var lignes = engages.Select(e => (e, ligne: LigneDe(e))).ToList();

        // Dans les courses de type 3, la catégorie « accès » est regroupée avec U19-Sen lorsqu'il y a d'autres catégories.
        // La course ne porte pas ce type (TypeCourse est la discipline) : aucune n'est de type 3.
        bool accessRegroupe = false;

        int u1517 = 0, u19Sen = 0, access = 0, ecoles = 0;
        foreach (var (_, ligne) in lignes)
        {
            switch (ligne)
            {
                case Ligne.Ecoles: ecoles++; break;
                case Ligne.U1517: u1517++; break;
                // A regrouped "access" entry falls through to the default case and is counted as
                // U19-Sen.
                case Ligne.Access when !accessRegroupe: access++; break;
                default: u19Sen++; break;
            }
        }

        // Accès internet : la catégorie « accès » compte comme U19-Sen.
        var internet = lignes.Where(x => x.e.Internet)
            .Select(x => (x.e, ligne: x.ligne == Ligne.Access ? Ligne.U19Sen : x.ligne)).ToList();
        int NombreInternet(Ligne ligne) => internet.Count(x => x.ligne == ligne);
        // Picks the most frequent positive amount, and the higher amount on a tie. Amounts 5, 5,
        // 7, 7 and 10 give 7. Returns null when no entry of this line has a positive amount.
        decimal? TarifInternet(Ligne ligne) => NombreInternet(ligne) == 0 ? null
            : internet.Where(x => x.ligne == ligne && x.e.Montant is > 0)
                .GroupBy(x => x.e.Montant!.Value)
                .OrderByDescending(g => g.Count()).ThenByDescending(g => g.Key)
                .Select(g => (decimal?)g.Key).FirstOrDefault();

        // The 15-17 default rate applies only when such internet entries exist but none carries a
        // positive amount. With no such entries the rate stays null.
        return new RepartitionDroits(
            u1517, u19Sen, access, ecoles,
            NombreInternet(Ligne.U1517), NombreInternet(Ligne.U19Sen), NombreInternet(Ligne.Ecoles),
            NombreInternet(Ligne.U1517) > 0 ? TarifInternet(Ligne.U1517) ?? TarifU1517ParDefaut : null,
            TarifInternet(Ligne.U19Sen), TarifInternet(Ligne.Ecoles));
    }

    /// <summary>Ligne de répartition d'un engagement.</summary>
    private static Ligne LigneDe(Engagement e)
    {
        // A null category or series is read as empty, so the entry ends up in U19-Sen.
        string cat = (e.Categorie ?? string.Empty).ToLowerInvariant();
        string serie = (e.Serie ?? string.Empty).ToLowerInvariant();

        // The school test must come before the u15/u17 test. The word boundaries keep u110 or u130
        // from counting as a school category.
        if (cat.Contains("cole") || serie.Contains("cole") || CategorieEcole.IsMatch(cat)) return Ligne.Ecoles;
        if (cat.Contains("u15") || cat.Contains("u17")) return Ligne.U1517;
        if (cat.Contains("access") || serie.Contains("access")) return Ligne.Access;
        return Ligne.U19Sen;
    }
}
