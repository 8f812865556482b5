using System.Windows;
using System.Windows.Controls;
using DrareTo.Domain.Entities;
using DrareTo.Timing.Chrono;

namespace DrareTo.App.ViewModels;

/// <summary>Un onglet de tour CLM : l'arrivée, ou les intermédiaires d'un circuit.</summary>
public sealed partial class OngletTour : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
{
    public int Tour { get; init; }
    public string Titre { get; init; } = string.Empty;
    public bool EstArrivee { get; init; }

    /// <summary>Libellé du bouton d'annulation : à l'arrivée, le coureur retourne en course.</summary>
    public string LibelleAnnulation { get; init; } = "Annuler le pointage ↩";

    /// <summary>Classés d'abord au rang, puis hors classement — ordre de remplissage par l'écran.</summary>
    public System.Collections.ObjectModel.ObservableCollection<ClmClasse> Lignes { get; } = new();

    /// <summary>Sélection PROPRE à l'onglet (une seule sélection active par grille).</summary>
    [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
    private ClmClasse? _selection;
}
