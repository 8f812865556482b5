using DrareTo.Domain.Entities;

namespace DrareTo.Application.Transpondeurs;

/// <summary>Lit un tableau XLSX des transpondeurs (anciennement : feuille Excel via OLE Automation, Transpondeur.pas). **[2026-06-D1] [2026-09-V00]**</summary>
public interface ITranspondeurImport
{
    /// <summary>Le chemin est choisi par l'UI via FileSaverPlateforme.ChoisirFichier : la couche métier ne voit jamais un dossier arbitraire. **[2026-10-#68]**</summary>
    IReadOnlyList<LigneTranspondeur> LireXlsx(string chemin);
}
