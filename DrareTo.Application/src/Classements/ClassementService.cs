using DrareTo.Application.Courses;
using DrareTo.Application.Depart;
using DrareTo.Application.Engagements;
using DrareTo.Application.Passages;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;

namespace DrareTo.Application.Classements;

/// <summary>
/// Combine les résultats d'étape (ou, à défaut, les passages détectés) avec la liste de départ en
/// mémoire pour produire les classements de la course.
/// </summary>
public sealed class ClassementService : IClassementService
{
    private readonly ICourseRepository _courses;
    private readonly IEngagementRepository _engagements;
    private readonly IPassageRepository _passages;
    private readonly IResultatEtapeRepository _resultatsEtape;

    public ClassementService(
        ICourseRepository courses,
        IEngagementRepository engagements,
        IPassageRepository passages,
        IResultatEtapeRepository resultatsEtape)
    {
        _courses = courses;
        _engagements = engagements;
        _passages = passages;
        _resultatsEtape = resultatsEtape;
    }

    /// <inheritdoc />
    public async Task<ClassementCourse> CalculerAsync(int courseId, CancellationToken ct = default)
    {
        Course course = await _courses.GetAsync(courseId, ct).ConfigureAwait(false)
            ?? throw new InvalidOperationException($"Course {courseId} introuvable.");

        IReadOnlyList<ResultatEtape> resultats =
            await _resultatsEtape.GetByCourseAsync(courseId, ct).ConfigureAwait(false);

        List<CoureurArrivee> coureurs;
        if (resultats.Count > 0)
        {
            coureurs = ProjeterDepuisResultats(resultats);
        }
        else
        {
            // Only when there are no stage results are raw passages replayed, with each category's
            // and series' start offset applied.
            coureurs = await ProjeterDepuisPassagesAsync(courseId, DecalagesDepart.Construire(course.Categories, course.Series), ct)
                .ConfigureAwait(false);
        }

        // Ajout des inscrits non partants absents de la projection.
        IReadOnlyList<Engagement> engages = await _engagements.GetByCourseAsync(courseId, ct).ConfigureAwait(false);
        // A non-starter who already appears in the projection is not added again, so nobody is
        // listed twice.
        HashSet<int> presents = coureurs.Select(static c => c.EngagementId).ToHashSet();
        coureurs.AddRange(engages
            .Where(e => e.Statut == StatutCoureur.NonPartant && !presents.Contains(e.Id))
            .Select(ProjeterNonPartant));

        // Classement selon l'ordre d'arrivée ; les coureurs non classables sont listés à part.
        IReadOnlyList<LigneClassement> scratch = MoteurClassement.ClasserSelonArrivee(coureurs);
        IReadOnlyList<GroupeClassement> parCategorie = MoteurClassement.RegrouperParCategorie(scratch);
        IReadOnlyList<GroupeClassement> parSerie = MoteurClassement.RegrouperParSerie(scratch);
        IReadOnlyList<LigneClassementEquipe> equipes = CalculerEquipes(course, scratch);

        // Unranked riders are sorted by status order and then by bib number, separately from the
        // overall ranking.
        List<CoureurArrivee> horsClassement = coureurs
            .Where(c => !MoteurClassement.EstClassable(c.Statut))
            .OrderBy(c => MoteurClassement.OrdreStatut(c.Statut))
            .ThenBy(c => c.Dossard)
            .ToList();

        return new ClassementCourse(course.Type, scratch, parCategorie, parSerie, equipes, horsClassement);
    }

    // ── Projections ────────────────────────────────────────────────────────

    private static CoureurArrivee ProjeterNonPartant(Engagement e) => new(
        EngagementId: e.Id,
        Dossard: e.Dossard,
        Nom: $"{e.Licencie?.Nom} {e.Licencie?.Prenom}".Trim(),
        Club: e.Licencie?.Club?.Nom ?? string.Empty,
        Categorie: e.Categorie,
        Serie: e.Serie,
        Tours: 0,
        Temps: TimeSpan.Zero,
        Statut: e.Statut,
        OrdreArrivee: int.MaxValue,
        UciId: e.Licencie?.UciId);

    /// <summary>
    /// Construit les coureurs à partir des résultats d'étape déjà calculés.
    /// <see cref="ResultatEtape.RangScratch"/> donne l'ordre, <see cref="ResultatEtape.NombreDeTours"/>
    /// ou <see cref="ResultatEtape.ToursDeRetard"/> les tours, <see cref="ResultatEtape.Temps"/> le temps.
    /// <para>
    /// Si au moins un résultat porte un nombre de tours &gt; 0, ce nombre est utilisé tel quel. Sinon, on
    /// déduit les tours de <c>ToursDeRetard</c> (0 = leader, -1 = un tour derrière…).
    /// </para>
    /// </summary>
    private static List<CoureurArrivee> ProjeterDepuisResultats(IReadOnlyList<ResultatEtape> resultats)
    {
        // A single result with a positive lap count switches the whole list to absolute laps.
        // Otherwise laps come from ToursDeRetard negated, so one lap down gives -1 and the leader
        // stays ahead.
        bool toursAbsolus = resultats.Any(static r => r.NombreDeTours > 0);
        return resultats
            .OrderBy(static r => r.RangScratch.GetValueOrDefault(int.MaxValue))
            .Select((r, i) => new CoureurArrivee(
                EngagementId: r.EngagementId,
                Dossard: r.Engagement.Dossard,
                Nom: $"{r.Engagement.Licencie?.Nom} {r.Engagement.Licencie?.Prenom}".Trim(),
                Club: r.Engagement.Licencie?.Club?.Nom ?? string.Empty,
                Categorie: r.Engagement.Categorie,
                Serie: r.Engagement.Serie,
                Tours: toursAbsolus ? r.NombreDeTours : -r.ToursDeRetard,
                Temps: r.Temps ?? TimeSpan.Zero,
                Statut: r.Statut,
                OrdreArrivee: r.RangScratch ?? i + 1,
                UciId: r.Engagement.Licencie?.UciId))
            .ToList();
    }

    /// <summary>
    /// Reconstitue les coureurs depuis les passages bruts (si aucun résultat d'étape).
    /// Les temps sont décalés selon le départ de la catégorie et de la série ; le tri se fait
    /// sur les tours puis le temps.
    /// </summary>
    private async Task<List<CoureurArrivee>> ProjeterDepuisPassagesAsync(
        int courseId, DecalagesDepart decalages, CancellationToken ct)
    {
        IReadOnlyList<Engagement> engages = await _engagements.GetByCourseAsync(courseId, ct).ConfigureAwait(false);
        IReadOnlyList<Passage> passages = await _passages.GetByCourseAsync(courseId, ct).ConfigureAwait(false);

        Dictionary<int, List<Passage>> parEngagement = passages
            .Where(static p => p.EngagementId.HasValue)
            .GroupBy(static p => p.EngagementId!.Value)
            .ToDictionary(static g => g.Key, static g => g.ToList());

        List<(CoureurArrivee Coureur, TimeSpan Arrivee, DateTime Horodatage)> rows = [];
        foreach (Engagement e in engages)
        {
            // Riders who were entered but have no detected passage are dropped here; only
            // non-starters are added back later.
            if (!parEngagement.TryGetValue(e.Id, out List<Passage>? ps) || ps.Count == 0)
            {
                continue;
            }

            rows.Add(ProjeterCoureur(e, ps, decalages));
        }

        // Plus de tours → plus loin ; à tours égaux, premier temps puis premier passage.
        return rows
            .OrderByDescending(static x => x.Coureur.Tours)
            .ThenBy(static x => x.Arrivee)
            .ThenBy(static x => x.Horodatage)
            .Select(static (x, i) => x.Coureur with { OrdreArrivee = i + 1 })
            .ToList();
    }

    private static (CoureurArrivee Coureur, TimeSpan Arrivee, DateTime Horodatage) ProjeterCoureur(
        Engagement e, List<Passage> ps, DecalagesDepart decalages)
    {
        // The rider's last passage is the one with the highest TempsPassage, whatever order the
        // passages were stored in.
        Passage dernier = ps.OrderBy(static p => p.TempsPassage).Last();
        int tours = ps.Max(static p => p.NumeroTour);
        // When no passage carries a lap number, the number of passages is used as the lap count
        // instead.
        if (tours <= 0)
        {
            tours = ps.Count;
        }

        CoureurArrivee c = new(
            EngagementId: e.Id,
            Dossard: e.Dossard,
            Nom: $"{e.Licencie?.Nom} {e.Licencie?.Prenom}".Trim(),
            Club: e.Licencie?.Club?.Nom ?? string.Empty,
            Categorie: e.Categorie,
            Serie: e.Serie,
            Tours: tours,
            Temps: decalages.Appliquer(dernier.TempsPassageEnregistre, e.Categorie, e.Serie),
            Statut: e.Statut,
            OrdreArrivee: 0,
            UciId: e.Licencie?.UciId);

        return (c, decalages.Appliquer(dernier.TempsPassage, e.Categorie, e.Serie), dernier.HorodatageReception);
    }

    /// <summary>
    /// Calcule le classement par équipe depuis le scratch déjà classé ; vide si la course
    /// ne classe pas les équipes. Mode Temps si <c>ClassementEquipeParTemps</c>, sinon Points.
    /// <c>ClassementEquipeNbCoureurs</c> fixe le nombre de coureurs retenus (défaut 3).
    /// </summary>
    private static IReadOnlyList<LigneClassementEquipe> CalculerEquipes(Course course, IReadOnlyList<LigneClassement> scratch)
    {
        if (!course.ClassementEquipe)
        {
            return [];
        }

        // A team size of zero or less falls back to 3 riders.
        int nb = course.ClassementEquipeNbCoureurs > 0 ? course.ClassementEquipeNbCoureurs : 3;
        ModeEquipe mode = course.ClassementEquipeParTemps ? ModeEquipe.Temps : ModeEquipe.Points;
        return MoteurClassement.ClasserEquipe(scratch, mode, nb);
    }
}
