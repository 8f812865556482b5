namespace DrareTo.Application.Licensing;

/// <summary>Activation de la licence DrareToReglo (clé signée + empreinte machine).</summary>
public interface IActivationService
{
    /// <summary>Vérifie la clé puis l'enregistre et l'applique (feature R046).</summary>
    Task<LicenseInfo> ActiverAsync(string cle, CancellationToken ct = default);
    /// <summary>Envoie une demande d'activation/action par courriel ; renvoie (envoyé, message).</summary>
    Task<(bool ok, string message)> EnvoyerDemandeAsync(string titulaire, string email, string telephone, string dongle, CancellationToken ct = default);
}
