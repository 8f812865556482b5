/*
 * Declares the renderer that builds a previewable scratch-only classification document, including
 * riders outside the ranking.
 */
using DrareTo.Application.Reporting;
namespace DrareTo.Application.Classements;

/// <summary>Document de classement scratch seul (affichage et impression).</summary>
public interface IClassementScratchReport
{
    /// <summary>
    /// distanceKm is optional, and the dictionary maps int engagement keys to FFC category labels.
    /// </summary>
    DocumentApercu Generer(EnTeteClassement entete, IReadOnlyList<LigneClassement> scratch,
        double? distanceKm, IReadOnlyList<CoureurArrivee> horsClassement,
        IReadOnlyDictionary<int, string> catSerParEngagement,
        bool afficherTours = false, bool officieux = false);
}
