using DrareTo.Application.Classements;

namespace DrareTo.Application.Reporting;

/// <summary>Export XLSX du classement. ClosedXML, même raison de le faire en .NET que le
/// DOCX (src/server/Reporting) : exploitable tel quel sur un serveur headless. FileSaverPlateforme.Enregistrer
/// pour l'écriture côté UI (pas File.IO.Path/Directory, réservés à la couche plateforme).</summary>
public interface IClassementXlsxExport
{
    /// <summary>
    /// One sheet, fixed columns, no intermediate times; the path comes from the UI layer.
    /// </summary>
    void Ecrire(string chemin, EnTeteClassement entete, IReadOnlyList<LigneClassementXlsx> lignes);

    // Classement CLM (une ligne par coureur, le(s) chrono(s) inter(s) en colonnes
    // dynamiques selon les points inters réellement présents — titresInters, ordonné par le schéma de
    // points contre-la-montre). L'autre méthode, une seule feuille pour tout le classement, n'a pas le
    // même modèle (colonnes fixes, pas d'intermédiaires) : on n'y touche pas.
    void EcrireClm(string chemin, EnTeteClassement entete,
        IReadOnlyList<LigneClassementClmXlsx> lignes, IReadOnlyList<string> titresInters);
}
