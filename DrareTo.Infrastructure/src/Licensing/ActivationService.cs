using System.Net.Http.Json;
using System.Text.Json;
using DrareTo.Application.Licensing;

namespace DrareTo.Infrastructure.Licensing;

/// <summary>
/// Activation en ligne : échange une clé d'activation contre un jeton de licence signé,
/// que l'on installe via <see cref="ILicenseService.InstallerContenu"/> — le MÊME chemin que l'import
/// manuel d'un fichier (ADR 0008). <para/>
/// Protocole (contrat serveur) : <c>POST {Activation:Url}</c> avec
/// <c>{ cle, empreinte }</c> → <c>200</c> + corps <c>{ jeton }</c> ou le jeton brut,
/// <c>401</c>/<c>409</c> + <c>{ erreur }</c> en cas d'échec. Aucun serveur n'est contacté si l'URL n'est
/// pas configurée.
/// </summary>
public sealed class ActivationService : IActivationService
{
    /// <summary>
    /// Shared client; this class never disposes it, and only the response of each call is disposed.
    /// </summary>
    private readonly HttpClient _http;
    private readonly ILicenseService _license;
    private readonly string _url;
    private readonly string _machine;

    /// <summary><paramref name="url"/> : endpoint d'activation (vide ⇒ aucun contact réseau).</summary>
    public ActivationService(HttpClient http, ILicenseService license, string url, string empreinteMachine)
    {
        _http = http;
        _license = license;
        _url = url;
        _machine = empreinteMachine;
    }

    /// <summary>
    /// Every failure path returns an invalid LicenseInfo instead of throwing, so callers only read
    /// the result.
    /// </summary>
    public async Task<LicenseInfo> ActiverAsync(string cle, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(cle))
        {
            return new LicenseInfo(false, null, "Clé d'activation vide.");
        }

        // An empty or blank URL short-circuits before any network call, so no request is ever sent
        // without configuration.
        if (string.IsNullOrWhiteSpace(_url))
        {
            return new LicenseInfo(false, null, "Aucun serveur d'activation configuré (Activation:Url).");
        }

        try
        {
            var requete = new { cle = cle.Trim(), empreinte = _machine };
            // The body is read even when the status is an error, because the server's error text
            // feeds the returned message.
            using var rep = await _http.PostAsJsonAsync(_url, requete, ct).ConfigureAwait(false);
            var corps = await rep.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            if (!rep.IsSuccessStatusCode)
            {
                return new LicenseInfo(false, null, $"Activation refusée ({(int)rep.StatusCode}) : {Message(corps)}");
            }

            // Only a usable token reaches InstallerContenu, which does the signature check and
            // writes the file; a rejected token leaves the installed file untouched.
            var jeton = ExtraireJeton(corps);
            if (string.IsNullOrWhiteSpace(jeton))
            {
                return new LicenseInfo(false, null, "Réponse d'activation invalide (jeton manquant).");
            }

            return _license.InstallerContenu(jeton.Trim());
        }
        catch (Exception ex)
        {
            // Any exception, including cancellation or network failure, becomes a failed result
            // that carries its message.
            return new LicenseInfo(false, null, "Échec de l'activation en ligne : " + ex.Message);
        }
    }

    /// <inheritdoc/>
    public async Task<(bool ok, string message)> EnvoyerDemandeAsync(
        string titulaire, string email, string telephone, string dongle, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(titulaire))
        {
            return (false, "Le titulaire est obligatoire.");
        }

        if (string.IsNullOrWhiteSpace(_url))
        {
            return (false, "Aucun serveur d'activation configuré (Activation:Url).");
        }

        // Même hôte que l'endpoint d'activation, route /demande (adresse choisie par l'exploitant).
        var url = _url.Replace("/activation", "/demande", StringComparison.OrdinalIgnoreCase);
        // If the URL contains no "/activation", the replace leaves it unchanged and the request
        // goes to the activation endpoint itself.
        try
        {
            // Null optional fields are sent as empty strings, so the payload always holds every
            // property.
            var corps = new { titulaire = titulaire.Trim(), email = email?.Trim() ?? string.Empty,
                telephone = telephone?.Trim() ?? string.Empty, dongle = dongle?.Trim() ?? string.Empty, empreinte = _machine };
            using var rep = await _http.PostAsJsonAsync(url, corps, ct).ConfigureAwait(false);
            var texte = await rep.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            return rep.IsSuccessStatusCode
                ? (true, "Demande envoyée. Vous recevrez votre clé d'activation par e-mail.")
                : (false, $"Échec de l'envoi ({(int)rep.StatusCode}) : {Message(texte)}");
        }
        catch (Exception ex)
        {
            return (false, "Échec de l'envoi de la demande : " + ex.Message);
        }
    }

    /// <summary>Jeton brut ou <c>{ "jeton": … }</c> (ou variantes courantes).</summary>
    private static string? ExtraireJeton(string corps)
    {
        corps = corps.Trim();
        // A body that does not start with '{' is taken as the raw token, for example
        // "eyJ...abc.sig==".
        if (!corps.StartsWith('{'))
        {
            return corps;
        }

        try
        {
            // An unparsable object, or one without a matching property, falls through to returning
            // the whole trimmed body, which verification will then reject.
            using var doc = JsonDocument.Parse(corps);
            foreach (var nom in new[] { "jeton", "token", "licence", "license" })
            {
                // GetString throws InvalidOperationException for a non-string value such as a
                // number; that is not a JsonException, so it reaches the caller's catch.
                if (doc.RootElement.TryGetProperty(nom, out var el) && el.GetString() is { Length: > 0 } v)
                {
                    return v;
                }
            }
        }
        catch (JsonException)
        {
        }

        return corps;
    }

    /// <summary>Message lisible d'une réponse d'erreur (<c>{ "erreur": … }</c> ou texte brut).</summary>
    private static string Message(string corps)
    {
        corps = corps.Trim();
        if (!corps.StartsWith('{'))
        {
            // Raw error text is capped at 200 characters so one long HTML page cannot swamp the
            // message; 500 characters gives the first 200.
            return corps.Length > 200 ? corps[..200] : corps;
        }

        try
        {
            using var doc = JsonDocument.Parse(corps);
            // The first non-empty key in this order wins: "erreur", then "error", then "message".
            foreach (var nom in new[] { "erreur", "error", "message" })
            {
                if (doc.RootElement.TryGetProperty(nom, out var el) && el.GetString() is { Length: > 0 } v)
                {
                    return v;
                }
            }
        }
        catch (JsonException)
        {
        }

        return corps.Length > 200 ? corps[..200] : corps;
    }
}
