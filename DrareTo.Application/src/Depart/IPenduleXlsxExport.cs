namespace DrareTo.Application.Depart;

/// <summary>Export XLSX tableur des pendules chargées (1 feuille par section, séries).</summary>
public interface IPenduleXlsxExport
{
    /// <summary>
    /// Writes to the given path.
    /// </summary>
    void Ecrire(string chemin, IReadOnlyList<DepartPendule> departs);
}
