using DrareTo.Application.Reporting;
namespace DrareTo.Application.Classements;

/// <summary>Document des heures de passage intermédiaire (clichés de tour).</summary>
public interface IPassagesTourReport
{
    /// <summary>
    /// nbTours sets the number of lap-passing columns in the document.
    /// </summary>
    DocumentApercu Generer(EnTeteClassement entete, IReadOnlyList<LignePassages> lignes,
        int nbTours, byte[]? logo = null);
}
