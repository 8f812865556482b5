// Stand-in for two outside servers the program talks to over HTTP, written from the program's calls:
// - the central clubs web service (Api:BaseUrl), as DrareTo.App/src/Hosting/HttpClubsServerApi.cs calls it:
//   GET /api/clubs-organisateurs, /api/categories, /api/series, /api/grilles, /api/prix-federation,
//   GET /api/licencies[?depuis=…] and POST /api/licencies (Authorization: Licence <jeton>);
//   and the start-grid files of DrareTo.Infrastructure/src/Depart/GrilleCxService.cs (IServeurGrillesCx):
//   PUT /api/grilles-cx/{nom} stores a file, GET /api/grilles-cx/{nom} returns it with its
//   deposit time in Last-Modified (404 when nothing was deposited under that name);
// - the licence server (Activation:Url), as DrareTo.Infrastructure/src/Licensing/ActivationService.cs calls it:
//   POST /licence/activation and POST /licence/demande. It ALWAYS refuses, with an error status
//   and { "erreur": … }: it issues no key and no token.
// - the update feed (Update:Url), as DrareTo.App/src/Hosting/UpdateService.cs reads it through Velopack: the files
//   of the folder mises-a-jour beside the program, under /mises-a-jour/ (404 for a missing file). It
//   ships with the feed of no release (releases.win.json holding {"Assets":[]}), so a check finds no
//   update; a release's packages and feed put in that folder are served as they are.
// It serves the data file donnees.json, loaded at start, plus what it was sent (held in memory).
using System.Collections.Concurrent;
using System.Text.Json;
using DrareTo.Application.Sync;
using Microsoft.Extensions.FileProviders;
using Microsoft.Net.Http.Headers;

namespace DrareTo.Stubs.ServeurClubs;

/// <summary>Données du serveur : le fichier de départ, puis ce qu'il reçoit.</summary>
public sealed class DonneesServeur
{
    public List<ClubOrganisateurDto> ClubsOrganisateurs { get; init; } = [];
    public List<CategorieDto> Categories { get; init; } = [];
    public List<SerieDto> Series { get; init; } = [];
    public List<GrilleDto> Grilles { get; init; } = [];
    public List<PrixDto> PrixFederation { get; init; } = [];
    public List<LicencieCentralDto> Licencies { get; init; } = [];
}

/// <summary>Construit l'application web du serveur de remplacement.</summary>
public static class ServeurClubsApp
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Builds the app from the command line (<c>--urls http://127.0.0.1:port</c>); the data file is
    /// <c>donnees.json</c> beside the program unless <paramref name="fichierDonnees"/> names another.
    /// </summary>
    public static WebApplication Construire(string[] args, string? fichierDonnees = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        var app = builder.Build();

        var chemin = fichierDonnees ?? Path.Combine(AppContext.BaseDirectory, "donnees.json");
        var donnees = JsonSerializer.Deserialize<DonneesServeur>(File.ReadAllText(chemin), Json)
            ?? throw new InvalidDataException("Fichier de données vide : " + chemin);
        // Riders are keyed on their UCI id, the key of the server's upsert.
        var licencies = new Dictionary<string, LicencieCentralDto>(StringComparer.Ordinal);
        foreach (var l in donnees.Licencies) licencies[l.UciId] = l;
        var verrou = new object();
        var fichiers = new ConcurrentDictionary<string, (byte[] Contenu, DateTimeOffset DeposeLe)>(StringComparer.OrdinalIgnoreCase);

        app.MapGet("/api/clubs-organisateurs", () => Results.Json(donnees.ClubsOrganisateurs, Json));
        app.MapGet("/api/categories", () => Results.Json(donnees.Categories, Json));
        app.MapGet("/api/series", () => Results.Json(donnees.Series, Json));
        app.MapGet("/api/grilles", () => Results.Json(donnees.Grilles, Json));
        app.MapGet("/api/prix-federation", () => Results.Json(donnees.PrixFederation, Json));

        app.MapGet("/api/licencies", (string? depuis) =>
        {
            DateTimeOffset? seuil = null;
            if (!string.IsNullOrEmpty(depuis))
            {
                if (!DateTimeOffset.TryParse(depuis, System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.AssumeUniversal, out var d))
                    return Results.Json(new { erreur = "Paramètre depuis illisible : " + depuis }, Json, statusCode: 400);
                seuil = d;
            }
            lock (verrou)
            {
                // Strictly after the cursor: the client sends the latest instant it has already seen.
                var liste = licencies.Values
                    .Where(l => seuil is null || (l.MisAJourLe is { } m && m > seuil))
                    .OrderBy(l => l.MisAJourLe).ToList();
                return Results.Json(liste, Json);
            }
        });

        app.MapPost("/api/licencies", async (HttpRequest requete) =>
        {
            var auth = requete.Headers.Authorization.ToString();
            if (!auth.StartsWith("Licence ", StringComparison.Ordinal) || auth["Licence ".Length..].Trim().Length == 0)
                return Results.Json(new { erreur = "En-tête Authorization: Licence <jeton> requis." }, Json, statusCode: 401);
            List<LicencieCentralDto>? recus;
            try { recus = await requete.ReadFromJsonAsync<List<LicencieCentralDto>>(Json); }
            catch (JsonException ex) { return Results.Json(new { erreur = "Corps illisible : " + ex.Message }, Json, statusCode: 400); }
            recus ??= [];
            var ecrits = 0;
            lock (verrou)
            {
                var maintenant = DateTimeOffset.UtcNow;
                foreach (var l in recus.Where(l => !string.IsNullOrWhiteSpace(l.UciId)))
                {
                    // A row identical to the stored one (server stamp aside) is received but not written.
                    if (licencies.TryGetValue(l.UciId, out var existant) && existant with { MisAJourLe = null } == l with { MisAJourLe = null })
                        continue;
                    licencies[l.UciId] = l with { MisAJourLe = maintenant };
                    ecrits++;
                }
            }
            return Results.Json(new { recus = recus.Count, ecrits }, Json);
        });

        app.MapPut("/api/grilles-cx/{nom}", async (string nom, HttpRequest requete) =>
        {
            using var ms = new MemoryStream();
            await requete.Body.CopyToAsync(ms);
            // Last-Modified carries whole seconds: the deposit time is kept at that precision.
            var depose = DateTimeOffset.FromUnixTimeSeconds(DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            fichiers[nom] = (ms.ToArray(), depose);
            return Results.Json(new { nom, octets = ms.Length, deposeLe = depose }, Json);
        });

        app.MapGet("/api/grilles-cx/{nom}", (string nom, HttpResponse reponse) =>
        {
            if (!fichiers.TryGetValue(nom, out var f))
                return Results.Json(new { erreur = "Aucun fichier déposé sous ce nom : " + nom }, Json, statusCode: 404);
            reponse.Headers[HeaderNames.LastModified] = f.DeposeLe.ToString("R");
            return Results.Bytes(f.Contenu, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
        });

        // Licence server: every request is refused; no key or token exists here.
        app.MapPost("/licence/activation", async (HttpRequest requete) =>
        {
            var corps = await LireObjetAsync(requete);
            if (corps is null || !corps.Value.TryGetProperty("cle", out var cle) || string.IsNullOrWhiteSpace(cle.GetString()))
                return Results.Json(new { erreur = "Requête d'activation incomplète (cle, empreinte)." }, Json, statusCode: 400);
            return Results.Json(new { erreur = "Clé d'activation refusée : ce serveur de remplacement ne délivre aucune licence." }, Json, statusCode: 401);
        });
        app.MapPost("/licence/demande", async (HttpRequest requete) =>
        {
            var corps = await LireObjetAsync(requete);
            if (corps is null || !corps.Value.TryGetProperty("titulaire", out var t) || string.IsNullOrWhiteSpace(t.GetString()))
                return Results.Json(new { erreur = "Demande incomplète (titulaire)." }, Json, statusCode: 400);
            return Results.Json(new { erreur = "Demande refusée : ce serveur de remplacement ne traite aucune demande de licence." }, Json, statusCode: 403);
        });

        app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = new PhysicalFileProvider(Path.Combine(AppContext.BaseDirectory, "mises-a-jour")),
            RequestPath = "/mises-a-jour",
            // Velopack packages (.nupkg) have no registered content type.
            ServeUnknownFileTypes = true,
        });

        return app;
    }

    /// <summary>Corps JSON objet de la requête, ou <c>null</c> s'il n'en est pas un.</summary>
    private static async Task<JsonElement?> LireObjetAsync(HttpRequest requete)
    {
        try
        {
            var el = await JsonSerializer.DeserializeAsync<JsonElement>(requete.Body, Json);
            return el.ValueKind == JsonValueKind.Object ? el : null;
        }
        catch (JsonException) { return null; }
    }
}
