using DrareTo.Application.Classements;

namespace DrareTo.Application.Reporting;

/// <summary>Synthèse de course — éléments pour le PV remis à la sécurité (MD Welnezo — IReporting.GenereBilanPDF).</summary>
public interface IDossierSecuriteReport
{
    /// <summary>
    /// Built from the header and the safety data only, without any ranking.
    /// </summary>
    DocumentApercu Generer(EnTeteClassement entete, DossierSecuriteData data);
}
