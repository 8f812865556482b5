using DrareTo.Application.Reporting;
namespace DrareTo.Application.Classements;

/// <summary>Document des prix FFC (affichage et impression).</summary>
public interface IPrixFfcReport
{
    /// <summary>
    /// The logo is optional; null produces the document without one.
    /// </summary>
    DocumentApercu Generer(EnTeteClassement entete, IReadOnlyList<LignePrix> lignes, byte[]? logo = null);
}
