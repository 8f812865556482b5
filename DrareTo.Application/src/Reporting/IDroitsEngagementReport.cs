using DrareTo.Application.Classements;

namespace DrareTo.Application.Reporting;

/// <summary>Droits d'engagement aux organisateurs (MD Welnezo — CalculDroitsParticipation.ExporteLesDroits).</summary>
public interface IDroitsEngagementReport
{
    /// <summary>
    /// One row per fee line owed to the organisers.
    /// </summary>
    DocumentApercu Generer(EnTeteClassement entete, IReadOnlyList<DroitEngagementLigne> lignes);
}
