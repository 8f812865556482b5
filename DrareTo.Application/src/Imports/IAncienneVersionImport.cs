namespace DrareTo.Application.Imports;

/// <summary>Import des données d'une installation antérieure de ChronoFree
/// (fichiers SQLite V4/V5, schéma v1–v15), en fonction du contenu d'un
/// dossier. Trois étapes : analyse → aperçu → import (spec §6.7).</summary>
public interface IAncienneVersionImport
{
    /// <summary>Analyse le dossier source (lecture seule) : vérifie la
    /// présence des fichiers, lit le schéma, compte les enregistrements
    /// par nature, liste les courses. N'écrit rien.</summary>
    Task<AncienneBaseApercu> AnalyserAsync(string dossierSource, CancellationToken ct = default);

    /// <summary>Transfère vers la base courante les seuls éléments listés dans
    /// l'aperçu : registre des clubs (ensemble, fusion &lt; 80 %), des licences
    /// et des commissaires ; pour chaque course cochée, seulement ses
    /// engagements (ni modification ni suppression). Les doublons exacts sont
    /// ignorés (spec §6.3).</summary>
    Task<AncienneImportResult> ImporterAsync(AncienneBaseApercu apercu,
        IReadOnlyList<int> idsCourses, AncienneImportOptions options,
        IProgress<string>? progression = null, CancellationToken ct = default);

    /// <summary>Repasse en lecture seule les bases copiées localement (et
    /// ferme la base source) une fois l'import terminé ou abandonné.</summary>
    void Nettoyer(AncienneBaseApercu apercu);
}
