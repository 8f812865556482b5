using DrareTo.Application.Classements;

namespace DrareTo.Application.Reporting;

/// <summary>Export XLSX avec les deux formats possibles, gérés par la caisse propre de chaque ligne
/// (*.Parametrage.cs DossierOfficielLigne/CommuniquerLigne) : un "avec indentation" (une ligne de début
/// de section propre à chaque section et à chaque catégorie, plus un récapitulatif par catégorie) et un
/// "ligne à ligne" (une ligne par engagé, sans indentation).</summary>
public interface ICicleExport
{
    /// <summary>Prêt à enregistrer (FileSaver côté UI) ; jamais écrit directement sur le disque.</summary>
    byte[] Generer(EnTeteClassement entete, ClassementCourse classement);
}
