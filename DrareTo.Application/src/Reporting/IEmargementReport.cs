using DrareTo.Application.Classements;

namespace DrareTo.Application.Reporting;

/// <summary>Feuille d'émargement — saisie du temps réel, plusieurs tours par coureur.
/// Fichier PDF. `vierge` : mode "à imprimer à l'avance, à remplir à la main"
/// (pas la "Feuille d'émargement visuelle" d'Omnium.pas) — `lignes` vides, le coureur étant ensuite recopié
/// dans la feuille via le panneau d'émargement. `hauteurLigneMm` : pas le même usage en
/// vierge (8 mm : le coureur barre son temps au lieu d'écrire le chiffre en grand) qu'en pré-rempli (12 mm,
/// tel que tiré de ReglementationUCI). Toujours PDF : `generer_emargement` (R077) a perdu
/// son `format` (commande serveur long).</summary>
public interface IEmargementReport
{
    /// <summary>
    /// When vierge is true, lignes is empty; 8 mm rows suit the blank form, while pre-filled sheets
    /// use 12 mm.
    /// </summary>
    DocumentApercu Generer(EnTeteClassement entete,
                           IReadOnlyList<EmargementLigne> lignes,
                           IReadOnlyList<string> categories,
                           IReadOnlyList<string> series,
                           bool vierge,
                           double hauteurLigneMm = 8.0);
}
