using DrareTo.Application.Classements;

namespace DrareTo.Application.Reporting;

/// <summary>Étiquettes de transpondeurs (MD Welnezo — IReporting.TranspEtiquettes/DrawTranspAces). **[2026-06-L07]** **[2026-09-T12]** `EnTeteClassement` retiré.</summary>
public interface IEtiquettesTranspondeursReport
{
    /// <summary>
    /// Takes only the race title, no ranking header.
    /// </summary>
    DocumentApercu Generer(string titreCourse, IReadOnlyList<EtiquetteTranspondeur> etiquettes);
}
