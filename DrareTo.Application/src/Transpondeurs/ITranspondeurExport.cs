using DrareTo.Domain.Entities;

namespace DrareTo.Application.Transpondeurs;

/// <summary>Écrit un tableau XLSX des transpondeurs (anciennement : feuille Excel via OLE Automation, Transpondeur.pas).</summary>
public interface ITranspondeurExport
{
    /// <summary>Le chemin est choisi par l'UI via FileSaverPlateforme.SelectionnerDestination.</summary>
    void EcrireXlsx(string chemin, IReadOnlyList<LigneTranspondeur> transpondeurs);
}
