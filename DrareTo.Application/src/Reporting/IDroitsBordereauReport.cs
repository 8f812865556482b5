using DrareTo.Application.Classements;

namespace DrareTo.Application.Reporting;

/// <summary>Bordereau-facture des droits (MD Welnezo — CalculDroitsParticipation.ExporteFacture).</summary>
public interface IDroitsBordereauReport
{
    /// <summary>
    /// Invoice of entry fees, built from the prepared bordereau data.
    /// </summary>
    DocumentApercu Generer(EnTeteClassement entete, DroitsBordereauData data);
}
