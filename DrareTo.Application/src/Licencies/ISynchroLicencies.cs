namespace DrareTo.Application.Licencies;

/// <summary>Synchronisation des licenciés avec le serveur central.</summary>
public interface ISynchroLicencies
{
    /// <summary>
    /// A full round with the central server, as opposed to the opportunistic upload below.
    /// </summary>
    Task<ResultatSynchroLicencies> SynchroniserAsync(CancellationToken ct = default);
    /// <summary>
    /// Upload only, when conditions allow; returns the number of licence holders sent.
    /// </summary>
    Task<int> EnvoyerSiPossibleAsync(CancellationToken ct = default);
}
