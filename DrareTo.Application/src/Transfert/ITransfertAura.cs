using DrareTo.Domain.Entities;

namespace DrareTo.Application.Transfert;

/// <summary>Un fichier à transférer : contenu binaire + nom.</summary>
public record FichierTransfert(string Nom, byte[] Contenu);

/// <summary>Transfert direct des fichiers de course vers le chronométreur Aura.</summary>
public interface ITransfertAura
{
    /// <summary>Envoie les fichiers de la course dans l'archive `nomZip` ; `envoyerCourriels` : notifier aussi
    /// par courriel.</summary>
    Task<string?> EnvoyerAsync(
        string nomZip, IReadOnlyList<FichierTransfert> fichiers, FichierTransfert? classementScratch,
        InfosCourseTransfert course, bool envoyerCourriels = true, CancellationToken ct = default);
}
