using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Velopack;

namespace DrareTo.App.Hosting;

/// <summary>
/// Mises à jour automatiques via Velopack. L'URL de flux est lue depuis la configuration
/// (<c>Update:Url</c>), avec une adresse par défaut si elle n'est pas renseignée.
/// </summary>
public sealed class UpdateService
{
    /// <summary>
    /// Used whenever Update:Url is missing, empty or only whitespace.
    /// </summary>
    private const string UrlParDefaut = "https://updates.example/updates";

    private readonly string _url;
    private UpdateManager? _mgr;
    private UpdateInfo? _info;

    public UpdateService(IConfiguration config)
    {
        // Whitespace-only configuration counts as absent, so _url is never empty here.
        _url = string.IsNullOrWhiteSpace(config["Update:Url"]) ? UrlParDefaut : config["Update:Url"]!;
    }

    /// <summary>Vérifie l'existence d'une mise à jour. Retourne sa version, ou <c>null</c> si l'on est à jour.</summary>
    public async Task<string?> VerifierAsync()
    {
        // The constructor always supplies a non-blank URL, so this branch only matters if that
        // rule changes.
        if (string.IsNullOrWhiteSpace(_url))
        {
            return null;
        }

        try
        {
            // The manager is kept in a field because AppliquerEtRedemarrerAsync reuses this
            // instance together with _info.
            _mgr = new UpdateManager(_url);
            if (!_mgr.IsInstalled)
            {
                return null; // application non installée via Velopack (lancement de développement, etc.)
            }

            // A null result means no newer release, and _info is reset to null, so a later apply
            // call does nothing.
            _info = await _mgr.CheckForUpdatesAsync().ConfigureAwait(false);
            return _info?.TargetFullRelease.Version.ToString();
        }
        catch
        {
            // Any failure, such as a network or feed error, is reported as "up to date" and the
            // exception is dropped.
            return null;
        }
    }

    /// <summary>Télécharge la mise à jour vérifiée, l'applique et redémarre l'application.</summary>
    public async Task<string> AppliquerEtRedemarrerAsync()
    {
        // VerifierAsync must have found an update first; calling this first returns a message and
        // does nothing else.
        if (_mgr is null || _info is null)
        {
            return "Aucune mise à jour à appliquer.";
        }

        try
        {
            await _mgr.DownloadUpdatesAsync(_info).ConfigureAwait(false);
            // Per the inline note this ends the process, so the return on the next line only runs
            // if the call returns.
            _mgr.ApplyUpdatesAndRestart(_info); // termine ce processus
            return "Mise à jour téléchargée, redémarrage…";
        }
        catch (Exception ex)
        {
            // Only the exception message reaches the caller as text; the exception itself is not
            // rethrown.
            return $"Échec de la mise à jour : {ex.Message}";
        }
    }

    /// <summary>Raccourci : vérifie puis, si une mise à jour existe, l'applique et redémarre.</summary>
    public async Task<string> RechercherEtAppliquerAsync()
    {
        var version = await VerifierAsync().ConfigureAwait(false);
        // A failed check also lands here because VerifierAsync returns null on any error.
        if (version is null) return "R-Cycling est à jour.";
        return await AppliquerEtRedemarrerAsync().ConfigureAwait(false);
    }
}
