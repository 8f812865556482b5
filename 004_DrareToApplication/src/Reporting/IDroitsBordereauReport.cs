using DrareTo.Application.Classements;

namespace DrareTo.Application.Reporting;

/// <summary>Bordereau-facture des droits (MD Welnezo — CalculDroitsParticipation.ExporteFacture). **[2026-06-L06]**</summary>
public interface IDroitsBordereauReport
{
    /// <summary>
    /// Invoice of entry fees, built from the prepared bordereau data.
    /// </summary>
    DocumentApercu Generer(EnTeteClassement entete, DroitsBordereauData data);
}
