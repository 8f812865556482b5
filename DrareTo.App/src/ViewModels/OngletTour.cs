using System.Collections.ObjectModel;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Onglet de la fenêtre classement d'une classe : porte le tour, son titre, la liste ordonnée
/// des lignes et la sélection, pour que la fenêtre affiche le bon tableau selon l'onglet actif.
/// </summary>
public sealed class OngletTour
{
    /// <summary>Numéro du tour dont l'onglet affiche le classement</summary>
    /// <remarks>Propriété d'initialisation requise</remarks>
    public required int Tour { get; init; }

    /// <summary>Titre affiché dans l'en-tête de l'onglet</summary>
    /// <remarks>Propriété d'initialisation requise</remarks>
    public required string Titre { get; init; }

    /// <summary>Lignes ordonnées du tableau de l'onglet</summary>
    public ObservableCollection<ClmClasse> Lignes { get; } = new();

    /// <summary>Ligne sélectionnée dans l'onglet, ou <see langword="null"/></summary>
    public ClmClasse? Selection { get; set; }

    /// <summary>Indique si l'onglet affiche un classement d'arrivée.</summary>
    /// <remarks>Propriété d'initialisation requise</remarks>
    public required bool EstArrivee { get; init; }

    /// <summary>Libellé du bouton d'annulation d'un cycliste dans cet onglet.</summary>
    /// <remarks>Propriété d'initialisation requise</remarks>
    public required string LibelleAnnulation { get; init; }
}
