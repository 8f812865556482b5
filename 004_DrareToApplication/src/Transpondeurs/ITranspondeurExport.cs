using DrareTo.Domain.Entities;

namespace DrareTo.Application.Transpondeurs;

/// <summary>Écrit un tableau XLSX des transpondeurs (anciennement : feuille Excel via OLE Automation, Transpondeur.pas). **[2026-06-D1] [2026-09-V00]**</summary>
public interface ITranspondeurExport
{
    /// <summary>Le chemin est choisi par l'UI via FileSaverPlateforme.SelectionnerDestination. **[2026-10-#68]**</summary>
    void EcrireXlsx(string chemin, IReadOnlyList<LigneTranspondeur> transpondeurs);
}
