/*
 * Immutable row records for the result grids, one of them carrying place, time, gap, a hors-délais
 * flag and laps behind.
 */
using System.Globalization;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace DrareTo.App.ViewModels;

public sealed record ArriveePartant(int EngagementId, int Dossard, string Nom, string Club);

/// <summary>Ligne de la grille des arrivés d'une classe.</summary>
public sealed record ArriveeClasse(
    int EngagementId, int Place, int Dossard, string Nom, string Club,
    string Temps, string Ecart, bool HorsDelais, int ToursDeRetard)
{
    /// <summary>
    /// Zero laps behind gives an empty string, so the cell stays blank.
    /// </summary>
    public string ToursDeRetardTexte => ToursDeRetard > 0
        ? ToursDeRetard.ToString(CultureInfo.CurrentCulture)
        : string.Empty;
}

public sealed record ArriveeHors(int EngagementId, int Dossard, string Nom, string Club);
