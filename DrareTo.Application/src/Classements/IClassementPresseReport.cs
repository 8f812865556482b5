using DrareTo.Application.Reporting;
namespace DrareTo.Application.Classements;

/// <summary>Fichier presse : scratch → catégories → séries, une page continue, public RSS.</summary>
public interface IClassementPresseReport
{
    /// <param name="catSerParEngagement">catégorie (et série) officielles FFC par engagement —
    /// le classement par catégorie l'emporte sur celle d'engagement (spec 5.8.3).</param>
    DocumentApercu Generer(EnTeteClassement entete, IReadOnlyList<LigneClassement> scratch,
        IReadOnlyDictionary<int, string> catSerParEngagement, byte[]? logo = null, bool officieux = false);
}
