using DrareTo.Application.Classements;

namespace DrareTo.Application.Reporting;

/// <summary>Dossier officiel des résultats (MD Welnezo — DossOfficiel.DrawAll + EnregistrerDossier).</summary>
public interface IDossierOfficielReport
{
    /// <summary>
    /// Needs both the file data and the computed ranking of the race.
    /// </summary>
    DocumentApercu Generer(EnTeteClassement entete, DossierOfficielData data, ClassementCourse classement);
}
