namespace DrareTo.Application.Imports;

/// <summary>Export web d'un classement d'épreuve.</summary>
public interface ICicleWebExport
{
    /// <summary>
    /// Returns the generated web export as bytes; the caller decides where it goes, nothing is
    /// written here.
    /// </summary>
    byte[] Generer(CicleEpreuve epreuve, IReadOnlyList<CicleLigne> classement);
}
