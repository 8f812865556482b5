/*
 * Client for the central web service, built on HttpClient. Each read method appends a path to the
 * base URL taken from Api:BaseUrl and deserializes a JSON array. The push method posts licence
 * holders with the installed licence token and returns the count the server reports as written.
 * The base URL is checked on each call rather than in the constructor, so missing configuration
 * only surfaces when a request is attempted.
 */
using System.Net.Http;
using System.Net.Http.Json;
using DrareTo.Application.Licensing;
using DrareTo.Application.Sync;

namespace DrareTo.App.Hosting;

/// <summary>Implémentation HTTP de <see cref="IClubsServerApi"/> vers le web service central.</summary>
public sealed class HttpClubsServerApi : IClubsServerApi
{
    /// <summary>
    /// Shape of the push response body; only Ecrits is returned to callers.
    /// </summary>
    private sealed record ResultatEnvoi(int Recus, int Ecrits);

    public Task<IReadOnlyList<ClubOrganisateurDto>> GetClubsOrganisateursAsync(CancellationToken ct = default)
        => GetAsync<ClubOrganisateurDto>("/api/clubs-organisateurs", ct);

    public Task<IReadOnlyList<CategorieDto>> GetCategoriesAsync(CancellationToken ct = default)
        => GetAsync<CategorieDto>("/api/categories", ct);

    public Task<IReadOnlyList<SerieDto>> GetSeriesAsync(CancellationToken ct = default)
        => GetAsync<SerieDto>("/api/series", ct);

    public Task<IReadOnlyList<GrilleDto>> GetGrillesAsync(CancellationToken ct = default)
        => GetAsync<GrilleDto>("/api/grilles", ct);

    public Task<IReadOnlyList<PrixDto>> GetPrixFederationAsync(CancellationToken ct = default)
        => GetAsync<PrixDto>("/api/prix-federation", ct);

    /// <summary>
    /// The optional date is converted to UTC, formatted in round-trip ISO 8601 form and escaped,
    /// because its ':' characters must not be left raw in the query string.
    /// </summary>
    public Task<IReadOnlyList<LicencieCentralDto>> GetLicenciesAsync(DateTimeOffset? depuis = null, CancellationToken ct = default)
        => GetAsync<LicencieCentralDto>(depuis is null ? "/api/licencies" : $"/api/licencies?depuis={Uri.EscapeDataString(depuis.Value.UtcDateTime.ToString("o"))}", ct);

    public async Task<int> PousserLicenciesAsync(IReadOnlyList<LicencieCentralDto> licencies, CancellationToken ct = default)
    {
        // An empty list returns before the token check and before any network call, so it succeeds
        // even without a licence.
        if (licencies.Count == 0) return 0;
        // L'envoi exige le jeton de la licence installée.
        var jeton = _licence.Jeton;
        // A missing licence fails here with InvalidOperationException instead of sending an
        // unauthenticated request.
        if (string.IsNullOrWhiteSpace(jeton))
            throw new InvalidOperationException("Aucune licence installée : ce poste ne peut pas alimenter la base des licenciés.");

        using var requete = new HttpRequestMessage(HttpMethod.Post, Base() + "/api/licencies")
        {
            Content = JsonContent.Create(licencies)
        };
        // The header value is the word "Licence", a space and the token, added without header
        // format validation.
        requete.Headers.TryAddWithoutValidation("Authorization", "Licence " + jeton);
        using HttpResponseMessage reponse = await _http.SendAsync(requete, ct).ConfigureAwait(false);
        // Any non-success status throws HttpRequestException, so no count is read from an error
        // body.
        reponse.EnsureSuccessStatusCode();
        var resultat = await reponse.Content.ReadFromJsonAsync<ResultatEnvoi>(ct).ConfigureAwait(false);
        // A JSON null body yields 0 rather than an exception.
        return resultat?.Ecrits ?? 0;
    }

    private readonly HttpClient _http;
    private readonly ILicenseService _licence;
    private readonly string _baseUrl;

    public HttpClubsServerApi(HttpClient http, Microsoft.Extensions.Configuration.IConfiguration config, ILicenseService licence)
    { _http = http; _licence = licence; _baseUrl = config["Api:BaseUrl"]?.TrimEnd('/')!; }

    private string Base() => string.IsNullOrWhiteSpace(_baseUrl)
        ? throw new InvalidOperationException("URL du web service non configurée (Api:BaseUrl dans appsettings.json).")
        : _baseUrl;

    private async Task<IReadOnlyList<T>> GetAsync<T>(string chemin, CancellationToken ct)
    {
        // GetFromJsonAsync throws on non-success statuses; a JSON null body falls back to an empty
        // list.
        var resultat = await _http.GetFromJsonAsync<List<T>>(Base() + chemin, ct).ConfigureAwait(false);
        return resultat ?? new List<T>();
    }
}
