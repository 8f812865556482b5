using DrareTo.Application.Classements;

namespace DrareTo.Application.Reporting;

/// <summary>Rapport du classement CLM (R051) — une section par (catégorie × série) : classement + hors-classé. **[2026-06-L03] [2026-06-T22]**</summary>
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

    // **[2026-08-V12]** Sections CLM déjà construites (SectionsClmMapper.ClmVersSections, source unique
    // partagée UI/serveur) — sert de canal au serveur central quand la V5 est close. **[2026-09-#39]**
    // **[2026-10-#26]** `officieux`, passé tel quel à EnTetePdf : en-tête OFFICIEUX / officielles aux jugements au
    // lieu de ETAT CIVIL/NATIONALITE — exactement l'autre report (Generer, ci-dessus).
    DocumentApercu Generer(EnTeteClassement entete,
                           IReadOnlyList<SectionClassementClm> sections,
                           IReadOnlyList<string> titresInters,
                           byte[]? logo = null,
                           bool officieux = false);
}
