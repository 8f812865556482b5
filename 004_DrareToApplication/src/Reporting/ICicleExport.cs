using DrareTo.Application.Classements;

namespace DrareTo.Application.Reporting;

/// <summary>Export XLSX avec les deux formats possibles, gérés par la caisse propre de chaque ligne
/// (*.Parametrage.cs DossierOfficielLigne/CommuniquerLigne) : un "avec indentation" (une ligne de début
/// de section propre à chaque section et à chaque catégorie, plus un récapitulatif par catégorie) et un
/// "ligne à ligne" (une ligne par engagé, sans indentation). **[2026-07-V1 #79]**</summary>
public interface ICicleExport
{
    /// <summary>Prêt à enregistrer (FileSaver côté UI) ; jamais écrit directement sur le disque. **[2026-10-#68]**</summary>
    byte[] Generer(EnTeteClassement entete, ClassementCourse classement);
}
