using DrareTo.Application.Classements;

namespace DrareTo.Application.Reporting;

/// <summary>Liste des engagés (IReporting.pas PrintListEng). `titre` : "LISTE DES ENGAGES" par défaut,
/// "PRE-INSCRIPTIONS" pour la vue préinscription (htmlPreinscriptionServeur).</summary>
public interface IListeEngagesReport
{
    /// <summary>
    /// Pass "PRE-INSCRIPTIONS" as titre for the pre-registration view; otherwise the default title
    /// applies.
    /// </summary>
    DocumentApercu Generer(EnTeteClassement entete, IReadOnlyList<EngageLigne> engages, byte[]? logo = null,
                           string titre = "LISTE DES ENGAGES");
}
