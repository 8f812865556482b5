using DrareTo.Application.Classements;

namespace DrareTo.Application.Reporting;

/// <summary>Grille de départ d'une épreuve CX — une par catégorie (groupe). ApercuDocument
/// (alternative Avalonia "sous-pattern ApercuForm partagé" à DrareTo.Apercu, .AVALONIA_MIGRATION.md §5.1).
/// Logique de regroupement extraite de GestionCX.GrilleDepart.</summary>
public interface IGrilleCxReport
{
    /// <summary>Une seule catégorie (`categorie` non null) ou toutes les catégories de la course (null).
    /// `parLigne` : colonnes du tableau. `logo` : Parametrage.Logo.</summary>
    DocumentApercu Generer(EnTeteClassement entete, string? categorie,
                           IReadOnlyList<PlaceGrilleCx> places, int parLigne, byte[]? logo = null);
}
