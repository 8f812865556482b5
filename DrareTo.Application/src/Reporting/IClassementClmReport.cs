using DrareTo.Application.Classements;

namespace DrareTo.Application.Reporting;

/// <summary>Rapport du classement CLM (R051) — une section par (catégorie × série) : classement + hors-classé.</summary>
public interface IClassementClmReport
{
    /// <summary>
    /// Flat list of rows, grouped here into one section per category and series; titresInters names
    /// the intermediate time columns.
    /// </summary>
    DocumentApercu Generer(EnTeteClassement entete,
                           IReadOnlyList<LigneClassementClm> lignes,
                           IReadOnlyList<string> titresInters,
                           IReadOnlyList<CoureurArrivee>? horsClasses = null,
                           byte[]? logo = null,
                           bool officieux = false);

    // Sections CLM déjà construites (SectionsClmMapper.ClmVersSections, source unique
    // partagée UI/serveur) — sert de canal au serveur central quand la V5 est close.
    // `officieux`, passé tel quel à EnTetePdf : en-tête OFFICIEUX / officielles aux jugements au
    // lieu de ETAT CIVIL/NATIONALITE — exactement l'autre report (Generer, ci-dessus).
    DocumentApercu Generer(EnTeteClassement entete,
                           IReadOnlyList<SectionClassementClm> sections,
                           IReadOnlyList<string> titresInters,
                           byte[]? logo = null,
                           bool officieux = false);
}
