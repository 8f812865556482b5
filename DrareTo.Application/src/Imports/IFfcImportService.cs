using DrareTo.Domain.Entities;

namespace DrareTo.Application.Imports;

/// <summary>Importe la liste des engagés depuis un xlsx FFC (Engages*.xlsx).</summary>
public interface IFfcImportService
{
    /// <summary>Analyse sans rien écrire : présents / à créer dans la licence-clic, ou anomalies.</summary>
    Task<FfcImportApercu> AnalyserAsync(Stream xlsx, int courseId, CancellationToken ct = default);
    /// <summary>Applique : crée les licences manquantes, puis engage chaque ligne **dans l'ordre du fichier**
    /// (ordre d'inscription) et affecte les dossards à partir de <paramref name="dossardDepart"/>.</summary>
    Task<FfcImportResult> ImporterAsync(int courseId, IReadOnlyList<FfcEngageImport> lignes, int dossardDepart, CancellationToken ct = default);
}
