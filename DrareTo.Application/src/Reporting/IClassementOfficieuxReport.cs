using DrareTo.Application.Classements;

namespace DrareTo.Application.Reporting;

/// <summary>Classement provisoire (officieux) à la demande — trié sur le temps exposé (IReporting.pas GenereClassProv).</summary>
public interface IClassementOfficieuxReport
{
    /// <summary>
    /// The subtitle has a default and may be null, in which case the report has no subtitle line.
    /// </summary>
    DocumentApercu Generer(EnTeteClassement entete,
                           IReadOnlyList<LigneOfficieuse> lignes,
                           string? sousTitre = "Transpondeurs — classement provisoire");
}
