using System.Net;
using DrareTo.Application.Depart;
using DrareTo.Domain.Entities;
using DrareTo.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace DrareTo.Infrastructure.Depart;

/// <summary>
/// Grilles de départ cyclo-cross : construction à partir des engagés et des
/// rankings publiés sur le web service (<c>Api:BaseUrl</c>), stockage dans la table <c>GrillesCx</c>,
/// réattribution des dossards. Sert aussi d'échange de fichiers avec le serveur
/// (<see cref="IServeurGrillesCx"/>) : <c>PUT</c>/<c>GET {Api:BaseUrl}/api/grilles-cx/{nom}</c>, l'heure de
/// dépôt dans <c>Last-Modified</c>.
/// </summary>
public sealed class GrilleCxService : IGrilleCxService, IServeurGrillesCx
{
    private readonly IDbContextFactory<DrareToDbContext> _factory;
    private readonly HttpClient _http;
    private readonly string? _baseUrl;
    private readonly string _dossierCopies;

    /// <summary><paramref name="dossierCopies"/> : copies locales des rankings téléchargés
    /// (par défaut <c>%ProgramData%\R-Cycling\rankings</c>).</summary>
    public GrilleCxService(IDbContextFactory<DrareToDbContext> factory, HttpClient http, IConfiguration config,
        string? dossierCopies = null)
    {
        _factory = factory;
        _http = http;
        _baseUrl = config["Api:BaseUrl"]?.TrimEnd('/');
        _dossierCopies = dossierCopies ?? Path.Combine(DrareToPaths.DataDirectory, "rankings");
    }

    private string Url(string nomFichier) => (string.IsNullOrWhiteSpace(_baseUrl)
        ? throw new InvalidOperationException("URL du web service non configurée (Api:BaseUrl dans appsettings.json).")
        : _baseUrl) + "/api/grilles-cx/" + Uri.EscapeDataString(nomFichier);

    /// <inheritdoc />
    public async Task EnvoyerAsync(string nomFichier, Stream contenu, CancellationToken ct = default)
    {
        using var corps = new StreamContent(contenu);
        using var rep = await _http.PutAsync(Url(nomFichier), corps, ct).ConfigureAwait(false);
        rep.EnsureSuccessStatusCode();
    }

    /// <inheritdoc />
    /// <exception cref="FileNotFoundException">Aucun fichier déposé sous ce nom.</exception>
    public async Task<FichierGrille> LireAsync(string nomFichier, CancellationToken ct = default)
    {
        using var rep = await _http.GetAsync(Url(nomFichier), ct).ConfigureAwait(false);
        if (rep.StatusCode == HttpStatusCode.NotFound)
            throw new FileNotFoundException("Aucun fichier sur le serveur : " + nomFichier, nomFichier);
        rep.EnsureSuccessStatusCode();
        var octets = await rep.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
        return new FichierGrille(octets, rep.Content.Headers.LastModified?.UtcDateTime ?? DateTime.UtcNow);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<GrilleCxLigne>> GetAsync(int courseId, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.GrillesCx.AsNoTracking()
            .Where(l => l.CourseId == courseId)
            .OrderBy(l => l.OrdreClassement)
            .ToListAsync(ct);
    }

    /// <inheritdoc />
    public async Task<bool> ExisteAsync(int courseId, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.GrillesCx.AnyAsync(l => l.CourseId == courseId, ct);
    }

    /// <inheritdoc />
    public async Task<GrilleCxConstruite> ConstruireAsync(int courseId, TypeGrilleCx type, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var engages = await db.Engagements.AsNoTracking()
            .Include(e => e.Licencie).ThenInclude(l => l.Club)
            .Where(e => e.CourseId == courseId)
            .OrderBy(e => e.Dossard)
            .ToListAsync(ct);

        // Chaque engagé placé reçoit l'origine de sa place (« UCI 3 », « Ranking 12 », « Tirage au sort »).
        var places = new List<(Engagement Engagement, string Origine)>();
        DateTime? horsLigneDu = null;
        var rankingAbsent = false;
        if (type == TypeGrilleCx.SansRanking)
        {
            // Sans ranking : 100 + rang fixe + dossard, soit l'ordre des dossards, sans tri CX.
            places.AddRange(engages.Select(e => (e, "Sans ranking")));
        }
        else
        {
            var restants = engages.ToList();
            // Le classement UCI (seniors seulement) passe devant le ranking régional.
            if (RankingCx.NomFichierUci(type) is { } nomUci)
            {
                var (uci, du) = await LireRankingAsync(nomUci, ct).ConfigureAwait(false);
                horsLigneDu ??= du;
                Placer(uci, "UCI", restants, places);
            }
            var (regional, duRegional) = await LireRankingAsync(RankingCx.NomFichierRegional(type), ct).ConfigureAwait(false);
            horsLigneDu ??= duRegional;
            rankingAbsent = regional is null || regional.Count == 0;
            Placer(regional, "Ranking", restants, places);
            // Les coureurs sans ranking sont tirés au sort après les classés.
            places.AddRange(restants.OrderBy(_ => Random.Shared.Next()).Select(e => (e, "Tirage au sort")));
        }

        var lignes = places.Select((p, i) => new GrilleCxLigne
        {
            CourseId = courseId,
            OrdreClassement = i + 1,
            Ligne = i / IGrilleCxService.CoureursParLigne + 1,
            Dossard = p.Engagement.Dossard,
            NomPrenom = $"{p.Engagement.Licencie?.Nom} {p.Engagement.Licencie?.Prenom}".Trim(),
            Club = p.Engagement.Licencie?.Club?.Nom,
            UciId = p.Engagement.Licencie?.UciId,
            Ranking = p.Origine,
            TypeGrille = (int)type,
            EngagementId = p.Engagement.Id,
        }).ToList();

        // La nouvelle grille remplace celle de la course.
        await using var tx = await db.Database.BeginTransactionAsync(ct);
        await db.GrillesCx.Where(l => l.CourseId == courseId).ExecuteDeleteAsync(ct);
        db.GrillesCx.AddRange(lignes);
        await db.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
        return new GrilleCxConstruite(lignes, horsLigneDu, rankingAbsent);
    }

    /// <summary>Place, dans l'ordre du ranking, les engagés restants qui y figurent (par identifiant UCI).</summary>
    private static void Placer(IReadOnlyList<EntreeRankingCx>? ranking, string libelle,
        List<Engagement> restants, List<(Engagement, string)> places)
    {
        if (ranking is null) return;
        foreach (var entree in ranking.OrderBy(r => r.Rang))
        {
            var e = restants.Find(x => CleUci(x.Licencie?.UciId) is { Length: > 0 } c && c == CleUci(entree.UciId));
            if (e is null) continue;
            restants.Remove(e);
            places.Add((e, $"{libelle} {entree.Rang}"));
        }
    }

    private static string CleUci(string? uciId) => string.Concat((uciId ?? string.Empty).Where(char.IsDigit));

    /// <summary>
    /// Ranking publié sous ce nom (<c>null</c> s'il n'y en a pas). Le serveur injoignable, la copie
    /// téléchargée plus tôt sur ce poste sert, avec sa date ; sans copie, l'erreur remonte.
    /// </summary>
    private async Task<(IReadOnlyList<EntreeRankingCx>? Entrees, DateTime? HorsLigneDu)> LireRankingAsync(
        string nomFichier, CancellationToken ct)
    {
        var copie = Path.Combine(_dossierCopies, nomFichier);
        byte[] octets;
        DateTime? horsLigneDu = null;
        try
        {
            octets = (await LireAsync(nomFichier, ct).ConfigureAwait(false)).Contenu;
            Directory.CreateDirectory(_dossierCopies);
            await File.WriteAllBytesAsync(copie, octets, ct).ConfigureAwait(false);
        }
        catch (FileNotFoundException)
        {
            return (null, null);
        }
        catch (Exception ex) when ((ex is HttpRequestException || (ex is TaskCanceledException && !ct.IsCancellationRequested))
                                   && File.Exists(copie))
        {
            octets = await File.ReadAllBytesAsync(copie, ct).ConfigureAwait(false);
            horsLigneDu = File.GetLastWriteTime(copie);
        }
        using var flux = new MemoryStream(octets);
        return (RankingCxImport.Lire(flux).Entrees, horsLigneDu);
    }

    /// <inheritdoc />
    public async Task<int> ReattribuerDossardsAsync(int courseId, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var grille = await db.GrillesCx.Where(l => l.CourseId == courseId).OrderBy(l => l.OrdreClassement).ToListAsync(ct);
        var ids = grille.Select(l => l.EngagementId).ToList();
        var engages = await db.Engagements.Where(e => e.CourseId == courseId && ids.Contains(e.Id)).ToDictionaryAsync(e => e.Id, ct);
        // Les dossards déjà tenus par les coureurs de la grille, du plus petit au plus grand : les trous restent.
        var lignes = grille.Where(l => engages.ContainsKey(l.EngagementId)).ToList();
        var dossards = lignes.Select(l => engages[l.EngagementId].Dossard).Order().ToList();
        var changes = lignes.Select((l, i) => (Ligne: l, Engagement: engages[l.EngagementId], Dossard: dossards[i]))
            .Where(c => c.Engagement.Dossard != c.Dossard).ToList();
        if (changes.Count == 0) return 0;

        await using var tx = await db.Database.BeginTransactionAsync(ct);
        // Dossard unique par course : un passage par des numéros provisoires négatifs évite les collisions.
        foreach (var c in changes) c.Engagement.Dossard = -c.Engagement.Id;
        await db.SaveChangesAsync(ct);
        foreach (var c in changes)
        {
            c.Engagement.Dossard = c.Dossard;
            c.Ligne.Dossard = c.Dossard;
        }
        await db.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
        return changes.Count;
    }
}
