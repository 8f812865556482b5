using DrareTo.Domain.Enums;

namespace DrareTo.App.Models;

/// <summary>Un engagé « Hors classement » (coureur ou officiel) à afficher sous le tableau.</summary>
public sealed class HorsClassementRow
{
    /// <summary>
    /// Only init accessors, so a row is fixed once built and its values never change on screen
    /// afterwards.
    /// </summary>
    public int Dossard { get; init; }
    public string Nom { get; init; } = string.Empty;
    public string Club { get; init; } = string.Empty;

    /// <summary>Libellé du rôle (par ex. « Commissaire », « Arbitre régional »).</summary>
    public string Statut { get; init; } = string.Empty;
}
