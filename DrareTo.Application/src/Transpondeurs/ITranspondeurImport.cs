using DrareTo.Domain.Entities;

namespace DrareTo.Application.Transpondeurs;

/// <summary>Lit un tableau XLSX des transpondeurs (anciennement : feuille Excel via OLE Automation, Transpondeur.pas).</summary>
public interface ITranspondeurImport
{
    /// <summary>Le chemin est choisi par l'UI via FileSaverPlateforme.ChoisirFichier : la couche métier ne voit jamais un dossier arbitraire.</summary>
    IReadOnlyList<LigneTranspondeur> LireXlsx(string chemin);
}
