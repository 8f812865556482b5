using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using DrareTo.Application.Passages;
using DrareTo.Domain.Entities;

namespace DrareTo.Infrastructure.Persistence;

/// <summary>
/// Implémentation EF Core du <see cref="IPassageRepository"/>.
/// </summary>
/// <remarks>
/// Deux caches servent les deux lectures chaudes du pipeline de détection :
/// <list type="bullet">
///   <item>l'index puce → engagement de la course, relu par
///   <see cref="FindEngagementAsync"/> à chaque détection ;</item>
///   <item>les temps de passage de la course, relus à chaque insertion par
///   <see cref="AddPassageAsync"/> (écart au passage précédent).</item>
/// </list>
/// Le cache des puces est borné dans le temps : un coureur ré-engagé change de puce
/// pendant le live, et un cache à vie le masquerait. Une puce inconnue du cache fait
/// relire l'index, au plus une fois par <see cref="DelaiRelecturePuceInconnue"/>.
/// Le cache des temps n'est resservi que si le nombre de passages en base n'a pas
/// changé. <see cref="GetByCourseAsync"/> lit toujours en base.
///
/// Les suppressions et modifications oublient le cache des temps de la course. Le
/// verrou <c>_verrou</c> protège les deux caches.
/// </remarks>
public sealed class EfPassageRepository : IPassageRepository
{
    /// <summary>
    /// Borne de validité du cache puce → engagement. Le pipeline de détection interroge
    /// l'index à chaque passage (<see cref="FindEngagementAsync"/>) : le mettre en cache
    /// économise une requête SQLite par détection.
    /// </summary>
    public static readonly TimeSpan DureeCachePuces = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Délai minimal entre deux relectures quand une puce est inconnue du cache frais.
    /// Un coureur ré-engagé pendant la course a sa puce relue au plus une seconde après
    /// la lecture précédente, au lieu d'attendre l'expiration du cache.
    /// </summary>
    public static readonly TimeSpan DelaiRelecturePuceInconnue = TimeSpan.FromSeconds(1);

    private readonly IDbContextFactory<DrareToDbContext> _factory;
    private readonly TimeProvider _horloge;

    private sealed record CachePuces(
        Dictionary<string, EngagementRef> ParPuce,
        long LuA);

    private readonly object _verrou = new();
    private readonly Dictionary<int, CachePuces> _puces = new();

    // Liste triée par temps de passage, une entrée par passage.
    private readonly Dictionary<int, List<(TimeSpan Temps, TimeSpan Enregistre)>> _temps = new();

    public EfPassageRepository(IDbContextFactory<DrareToDbContext> factory, TimeProvider? horloge = null)
    {
        _factory = factory;
        // Without an explicit clock the system clock is used. Passing a TimeProvider controls the
        // cache delays.
        _horloge = horloge ?? TimeProvider.System;
    }

    public async Task<EngagementRef?> FindEngagementAsync(
        int courseId,
        string numeroTranspondeur,
        CancellationToken ct = default)
    {
        var cle = CleDePuce(numeroTranspondeur);
        // The timestamp is taken before the read, so LuA dates the cache from the start of the
        // query and never later than the data it holds.
        var maintenant = _horloge.GetTimestamp();
        CachePuces? cache;
        lock (_verrou)
        {
            _puces.TryGetValue(courseId, out cache);
        }
        if (cache is not null
            && _horloge.GetElapsedTime(cache.LuA, maintenant) < DureeCachePuces)
        {
            if (cache.ParPuce.TryGetValue(cle, out var depuisCache))
                return depuisCache;

            // Puce inconnue du cache frais : un engagement ajouté pendant le live
            // doit être reconnu vite, sans pour autant relire la base à chaque
            // détection ; le délai borne les relectures.
            if (_horloge.GetElapsedTime(cache.LuA, maintenant) < DelaiRelecturePuceInconnue)
                return null;
        }

        cache = await LirePucesAsync(courseId, maintenant, ct).ConfigureAwait(false);
        return cache.ParPuce.GetValueOrDefault(cle);
    }

    private async Task<CachePuces> LirePucesAsync(int courseId, long maintenant, CancellationToken ct)
    {
        await using var db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);
        var lignes = await db.Engagements.AsNoTracking()
            .Where(e => e.CourseId == courseId && e.NumeroTranspondeur != null)
            .OrderBy(e => e.Id)
            .Select(e => new
            {
                e.NumeroTranspondeur,
                Ref = new EngagementRef(e.Id, e.Dossard, e.Statut)
            })
            .ToListAsync(ct).ConfigureAwait(false);

        // Keys are compared ordinally, so letters in a chip number must match in case.
        var parPuce = new Dictionary<string, EngagementRef>(StringComparer.Ordinal);
        foreach (var ligne in lignes)
        {
            var cle = CleDePuce(ligne.NumeroTranspondeur!);
            // Une puce vide n'identifie personne. Deux puces qui s'écrivent pareil une
            // fois normalisées (3 et 003) : le premier du tri par Id l'emporte.
            if (cle.Length > 0)
                parPuce.TryAdd(cle, ligne.Ref);
        }

        // Each read replaces the course's index entirely, and a chip dropped from the database
        // disappears from the cache at this point.
        var cache = new CachePuces(parPuce, maintenant);
        lock (_verrou)
        {
            _puces[courseId] = cache;
        }
        return cache;
    }

    /// <summary>
    /// Numéro de puce sous sa forme canonique : sans espace ni zéro de tête, afin de
    /// rapprocher les puces qui ne sont pas toujours écrites à l'identique.
    /// </summary>
    private static string CleDePuce(string? numero)
    {
        var nu = (numero ?? string.Empty).Trim();
        if (nu.Length == 0)
            return string.Empty;
        // Only leading zeros are stripped, after trimming outer spaces. For example, "007" becomes
        // "7", "000" becomes "0", and a blank number becomes an empty key that matches no entry.
        var chiffres = nu.TrimStart('0');
        return chiffres.Length == 0 ? "0" : chiffres;
    }

    public async Task<bool> AddPassageAsync(Passage passage, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);

        // « Passage enregistré » : un passage qui suit de moins d'une seconde le
        // passage précédent de la course reprend le temps enregistré de celui-ci ;
        // sinon, il garde son propre temps de passage.
        var temps = await TempsDeLaCourseAsync(db, passage.CourseId, ct).ConfigureAwait(false);
        // The predecessor is the last cached passage whose time is less than or equal to the new
        // time, so an identical time counts as a gap of zero and is merged.
        var precedent = Precedent(temps, passage.TempsPassage);
        passage.TempsPassageEnregistre =
            precedent is ({ } pt, _) && passage.TempsPassage - pt < TimeSpan.FromSeconds(1)
                ? precedent.Value.Enregistre
                : passage.TempsPassage;

        db.Passages.Add(passage);
        try
        {
            await db.SaveChangesAsync(ct).ConfigureAwait(false);
        }
        catch (DbUpdateException ex) when ((ex.InnerException as SqliteException)?.SqliteErrorCode == 19)
        {
            // SQLITE_CONSTRAINT : le passage viole une contrainte d'unicité ; on
            // conserve celui déjà enregistré.
            return false;
        }

        // This point is reached only after a successful save, so the cache never holds a passage
        // the database refused.
        lock (_verrou)
        {
            // Le cache n'est complété que s'il est encore celui qui a été lu. Une
            // suppression a pu l'oublier entre-temps : il est alors reconstruit à la
            // prochaine consultation. S'il est intact, il reçoit le passage inséré.
            if (_temps.TryGetValue(passage.CourseId, out var liste)
                && ReferenceEquals(liste, temps))
            {
                Inserer(liste, (passage.TempsPassage, passage.TempsPassageEnregistre));
            }
        }

        return true;
    }

    /// <summary>
    /// Temps de passage de la course, triés. Le cache est resservi tant que le nombre
    /// de passages en base égale le sien ; sinon les temps sont relus en base.
    /// </summary>
    private async Task<List<(TimeSpan Temps, TimeSpan Enregistre)>> TempsDeLaCourseAsync(
        DrareToDbContext db,
        int courseId,
        CancellationToken ct)
    {
        List<(TimeSpan Temps, TimeSpan Enregistre)>? enCache;
        lock (_verrou)
        {
            _temps.TryGetValue(courseId, out enCache);
        }

        if (enCache is not null)
        {
            // Le compte est lu en base hors verrou : si un ajout est intervenu, le
            // cache est reconstruit plutôt que servi périmé.
            var enBase = await db.Passages
                .CountAsync(p => p.CourseId == courseId, ct).ConfigureAwait(false);
            int enMemoire;
            lock (_verrou)
            {
                // The count is read under the lock because Inserer mutates this same list under
                // that lock.
                enMemoire = enCache.Count;
            }
            // Equal counts are taken as proof the cache is current. For example, 12 rows in the
            // database against 12 cached entries serves the cache, and 13 triggers a full reread.
            if (enBase == enMemoire)
                return enCache;
        }

        var passages = await db.Passages.AsNoTracking()
            .Where(p => p.CourseId == courseId)
            .Select(p => new { p.TempsPassage, p.TempsPassageEnregistre })
            .ToListAsync(ct).ConfigureAwait(false);

        // Sorting here establishes the order that IndexApres and Inserer rely on to keep the list
        // sorted.
        var liste = passages
            .Select(p => (p.TempsPassage, p.TempsPassageEnregistre))
            .OrderBy(p => p.TempsPassage)
            .ToList();
        lock (_verrou)
        {
            _temps[courseId] = liste;
        }
        return liste;
    }

    private (TimeSpan Temps, TimeSpan Enregistre)? Precedent(
        List<(TimeSpan Temps, TimeSpan Enregistre)> liste,
        TimeSpan temps)
    {
        int i;
        lock (_verrou)
        {
            // IndexApres points just past the last time <= temps, so the entry before it is the
            // predecessor, and -1 means there is none.
            i = IndexApres(liste, temps) - 1;
            return i < 0 ? null : liste[i];
        }
    }

    private static void Inserer(
        List<(TimeSpan Temps, TimeSpan Enregistre)> liste,
        (TimeSpan Temps, TimeSpan Enregistre) passage)
    {
        // Dichotomie (verrou détenu par l'appelant) : on ne re-trie pas toute la liste.
        liste.Insert(IndexApres(liste, passage.Temps), passage);
    }

    private static int IndexApres(List<(TimeSpan Temps, TimeSpan Enregistre)> liste, TimeSpan temps)
    {
        var bas = 0;
        var haut = liste.Count;
        while (bas < haut)
        {
            var mid = (bas + haut) / 2;
            // Using <= returns the first index strictly after every equal time. Equal times are
            // therefore inserted after existing ones and keep their arrival order.
            if (liste[mid].Temps <= temps)
                bas = mid + 1;
            else
                haut = mid;
        }
        return bas;
    }

    /// <summary>
    /// Oublie les temps de passage de la course après une suppression ou une
    /// modification : ils seront relus à la prochaine consultation.
    /// </summary>
    private void OublierTemps(int courseId)
    {
        lock (_verrou)
        {
            _temps.Remove(courseId);
        }
    }

    public async Task<IReadOnlyList<Passage>> GetByCourseAsync(int courseId, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);

        var passages = await db.Passages.AsNoTracking()
            .Where(p => p.CourseId == courseId)
            .ToListAsync(ct).ConfigureAwait(false);

        // The ordering is applied in memory. OrderBy is stable, so equal passage times keep the
        // order the rows were returned in.
        return passages.OrderBy(p => p.TempsPassage).ToList();
    }

    public async Task<bool> SupprimerDernierPassageAsync(
        int courseId,
        int engagementId,
        CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);

        // The latest passage is chosen by passage time after loading every passage of the entry.
        // When times are equal, the first row returned wins.
        var dernier = (await db.Passages
                .Where(p => p.CourseId == courseId && p.EngagementId == engagementId)
                .ToListAsync(ct).ConfigureAwait(false))
            .OrderByDescending(p => p.TempsPassage)
            .FirstOrDefault();

        if (dernier is null)
            return false;

        db.Passages.Remove(dernier);
        await db.SaveChangesAsync(ct).ConfigureAwait(false);
        // The times cache is dropped after the save, so the next insertion rereads the database,
        // where this passage no longer exists.
        OublierTemps(courseId);
        return true;
    }

    public async Task<int> SupprimerPassagesDepuisTourAsync(
        int courseId,
        int engagementId,
        int tour,
        CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);

        var supprimes = await db.Passages
            .Where(p => p.CourseId == courseId
                        && p.EngagementId == engagementId
                        && p.NumeroTour >= tour)
            .ExecuteDeleteAsync(ct).ConfigureAwait(false);

        // The cache is dropped even when no row was deleted. This costs only one reread.
        OublierTemps(courseId);
        return supprimes;
    }

    public async Task<bool> ModifierDernierPassageAsync(
        int courseId,
        int engagementId,
        TimeSpan tempsPassage,
        TimeSpan tempsEnregistre,
        CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);

        var dernier = (await db.Passages
                .Where(p => p.CourseId == courseId && p.EngagementId == engagementId)
                .ToListAsync(ct).ConfigureAwait(false))
            .OrderByDescending(p => p.TempsPassage)
            .FirstOrDefault();

        if (dernier is null)
            return false;

        dernier.TempsPassage = tempsPassage;
        dernier.TempsPassageEnregistre = tempsEnregistre;
        // Both times are overwritten as given. Passages merged onto the old recorded time are not
        // recomputed.
        await db.SaveChangesAsync(ct).ConfigureAwait(false);
        OublierTemps(courseId);
        return true;
    }

    public async Task SupprimerTousPassagesAsync(int courseId, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct).ConfigureAwait(false);

        await db.Passages
            .Where(p => p.CourseId == courseId)
            .ExecuteDeleteAsync(ct).ConfigureAwait(false);
        OublierTemps(courseId);
    }
}
