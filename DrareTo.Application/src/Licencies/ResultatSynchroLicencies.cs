namespace DrareTo.Application.Licencies;

/// <summary>Bilan d'une synchronisation du cache local avec le répertoire central.</summary>
public sealed record ResultatSynchroLicencies(int Recus, int Ajoutes, int Modifies, int Envoyes)
{
    /// <summary>
    /// Shared instance for a sync that did nothing; records are immutable, so sharing it is
    /// harmless.
    /// </summary>
    public static readonly ResultatSynchroLicencies Aucun = new(0, 0, 0, 0);
}
