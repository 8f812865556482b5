namespace DrareTo.Infrastructure.Depart;

/// <summary>
/// Start-grid file exchange with the server, addressed by file name; both calls accept
/// cancellation.
/// </summary>
public interface IServeurGrillesCx
{
    /// <summary>Envoyer un fichier vers le serveur.</summary>
    Task EnvoyerAsync(string nomFichier, Stream contenu, CancellationToken ct = default);

    /// <summary>Lire un fichier depuis le serveur.</summary>
    Task<FichierGrille> LireAsync(string nomFichier, CancellationToken ct = default);
}
