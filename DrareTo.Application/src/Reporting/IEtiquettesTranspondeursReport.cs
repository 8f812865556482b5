using DrareTo.Application.Classements;

namespace DrareTo.Application.Reporting;

/// <summary>Étiquettes de transpondeurs (MD Welnezo — IReporting.TranspEtiquettes/DrawTranspAces). `EnTeteClassement` retiré.</summary>
public interface IEtiquettesTranspondeursReport
{
    /// <summary>
    /// Takes only the race title, no ranking header.
    /// </summary>
    DocumentApercu Generer(string titreCourse, IReadOnlyList<EtiquetteTranspondeur> etiquettes);
}
