using System.Reflection;
using DrareTo.Application.Classements;
using DrareTo.Application.Courses;
using DrareTo.Application.Engagements;
using DrareTo.Application.Passages;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;

namespace DrareTo.Tests.Application;

public class MoteurClassementTests
{
    /// <summary>
    /// Each test rider has the bib as id and the same number in its name. The optional order is the
    /// arrival order read by ClasserSelonArrivee.
    /// </summary>
    private static CoureurArrivee C(int dossard, int tours, int secondes, StatutCoureur statut = StatutCoureur.EnCourse,
        string club = "VC Lyon", int ordre = 0)
        => new(dossard, dossard, $"Coureur {dossard}", club, "Senior", "1", tours, TimeSpan.FromSeconds(secondes), statut, ordre);

    [Fact]
    public void Classe_par_tours_puis_temps_et_ecarte_les_non_classables()
    {
        // Riders 5 and 6 have the best time and the most laps, yet Abandon and NonPartant leave
        // them out. The order is laps, then time: 4 (11 laps, 3650 s), 2 (11, 3700), 3 (10, 3500),
        // 1 (10, 3600).
        var lignes = MoteurClassement.ClasserParToursPuisTemps(
        [
            C(1, 10, 3600), C(2, 11, 3700), C(3, 10, 3500), C(4, 11, 3650),
            C(5, 11, 3000, StatutCoureur.Abandon), C(6, 11, 3000, StatutCoureur.NonPartant),
        ]);

        Assert.Equal([4, 2, 3, 1], lignes.Select(l => l.Coureur.Dossard));
        // The gap is to the leader's time on the same lap count: 3700 - 3650 = 50 s.
        Assert.Equal(TimeSpan.FromSeconds(50), lignes[1].Ecart);
        // When a rider is laps down, the gap is carried by EcartTours and the time gap stays zero.
        Assert.Equal(1, lignes[2].EcartTours);
        Assert.Equal(TimeSpan.Zero, lignes[2].Ecart);
    }

    [Fact]
    public void Codes_statut()
    {
        Assert.True(MoteurClassement.EstClassable(StatutCoureur.EnCourse));
        Assert.True(MoteurClassement.EstClassable(StatutCoureur.Classe));
        Assert.False(MoteurClassement.EstClassable(StatutCoureur.HorsDelais));
        Assert.Equal("DNS", MoteurClassement.CodeStatut(StatutCoureur.NonPartant));
        Assert.Equal("DNF", MoteurClassement.CodeStatut(StatutCoureur.Abandon));
        Assert.Equal("DSQ", MoteurClassement.CodeStatut(StatutCoureur.HorsCourse));
        Assert.Equal("OTL", MoteurClassement.CodeStatut(StatutCoureur.HorsDelais));
        Assert.Equal("", MoteurClassement.CodeStatut(StatutCoureur.Classe));
    }

    [Fact]
    public void Classe_selon_arrivee_avec_tours_de_retard()
    {
        // The rank follows the arrival order alone, so bib 4 comes last despite having 13 laps.
        var lignes = MoteurClassement.ClasserSelonArrivee(
        [
            C(3, 12, 3630, ordre: 3), C(1, 12, 3600, ordre: 1), C(4, 13, 3700, ordre: 4),
            C(2, 11, 3500, ordre: 2), C(5, 12, 3000, StatutCoureur.Abandon, ordre: 0),
        ]);

        Assert.Equal([1, 2, 3, 4], lignes.Select(l => l.Coureur.Dossard));
        Assert.Equal([1, 2, 3, 4], lignes.Select(l => l.Rang));
        // Bib 2 has 11 laps against the winner's 12: one lap down, no time gap.
        Assert.Equal((TimeSpan.Zero, 1), (lignes[1].Ecart, lignes[1].EcartTours));
        // The gap is 3630 - 3600 = 30 s.
        Assert.Equal((TimeSpan.FromSeconds(30), 0), (lignes[2].Ecart, lignes[2].EcartTours));
        // Bib 4 has more laps than the winner, yet shows a time gap of 3700 - 3600 = 100 s and
        // never a negative lap count.
        Assert.Equal((TimeSpan.FromSeconds(100), 0), (lignes[3].Ecart, lignes[3].EcartTours));
        // When no rider can be ranked, the result is an empty list, not an error.
        Assert.Empty(MoteurClassement.ClasserSelonArrivee([C(6, 1, 1, StatutCoureur.NonPartant)]));
    }

    /// <summary>
    /// The rank is also used as bib, and every rider has 10 laps. Team results therefore depend
    /// only on rank and time.
    /// </summary>
    private static LigneClassement L(int rang, string club, int secondes) => new(rang, C(rang, 10, secondes, club: club), TimeSpan.Zero, 0);

    // B apparaît d'abord ; « CLUB  b » est le même club que « Club B » ; C n'a que deux coureurs.
    private static readonly LigneClassement[] Scratch =
    [
        L(9, "CLUB  b", 3750), L(3, "Club B", 3606), L(2, "Club B", 3605), L(1, "Club A", 3600),
        L(6, "Club A", 3700), L(7, "Club A", 3710), L(10, "Club A", 3800), L(4, "Club C", 3601), L(5, "Club C", 3602),
    ];

    [Fact]
    public void Equipes_aux_points_departagees_par_les_places()
    {
        // Three riders count per club. A: 1 + 6 + 7 = 14, leaving out rank 10. B: 2 + 3 + 9 = 14.
        // C has only two riders and is not ranked.
        var equipes = MoteurClassement.ClasserEquipe(Scratch, ModeEquipe.Points, 3);

        // Points are tied at 14, and A's best place (1) beats B's (2).
        Assert.Equal(["Club A", "Club B"], equipes.Select(e => e.Club));
        Assert.Equal([14, 14], equipes.Select(e => e.TotalPoints));
        Assert.Equal([1, 6, 7], equipes[0].Coureurs.Select(l => l.Rang));
        // A team size of zero is rejected.
        Assert.Throws<ArgumentOutOfRangeException>(() => MoteurClassement.ClasserEquipe(Scratch, ModeEquipe.Points, 0));
    }

    [Fact]
    public void Equipes_au_temps()
    {
        var equipes = MoteurClassement.ClasserEquipe(Scratch, ModeEquipe.Temps, 3);

        // Times: B = 3605 + 3606 + 3750 = 10961 s, and A = 3600 + 3700 + 3710 = 11010 s. The
        // merged club is shown as "Club B", even though "CLUB  b" comes first.
        Assert.Equal(["Club B", "Club A"], equipes.Select(e => e.Club));
        Assert.Equal([1, 2], equipes.Select(e => e.Rang));
        Assert.Equal(TimeSpan.FromSeconds(3605 + 3606 + 3750), equipes[0].TotalTemps);
    }

    [Fact]
    public async Task Service_liste_a_part_les_non_classes_et_ajoute_les_non_partants()
    {
        Engagement E(int id, StatutCoureur statut, string categorie = "Senior")
            => new() { Id = id, Dossard = 100 + id, Categorie = categorie, Serie = "1", Statut = statut };
        ResultatEtape R(Engagement e, int? rang) => new() { EngagementId = e.Id, Engagement = e, Statut = e.Statut, RangScratch = rang, ToursDeRetard = rang is 2 ? 1 : 0, Temps = TimeSpan.FromSeconds(3600 + (rang ?? 0)) };
        Engagement e1 = E(1, StatutCoureur.Classe), e2 = E(2, StatutCoureur.Classe, "Junior"), e3 = E(3, StatutCoureur.Classe),
            dnf = E(4, StatutCoureur.Abandon), otl = E(5, StatutCoureur.HorsDelais), dns = E(6, StatutCoureur.NonPartant), dnsResultat = E(8, StatutCoureur.NonPartant);
        // The fake course repository returns course 1 for any call. The passage repository returns
        // null for every call.
        var service = new ClassementService(
            Faux<ICourseRepository>.Rendant(Task.FromResult<Course?>(new Course { Id = 1 })),
            Faux<IEngagementRepository>.Rendant(Task.FromResult<IReadOnlyList<Engagement>>([e1, e2, e3, dnf, otl, dns, E(7, StatutCoureur.EnCourse), dnsResultat])),
            Faux<IPassageRepository>.Rendant(null),
            Faux<IResultatEtapeRepository>.Rendant(Task.FromResult<IReadOnlyList<ResultatEtape>>([R(dnf, null), R(e3, 3), R(e1, 1), R(otl, null), R(e2, 2), R(dnsResultat, null)])));

        var classement = await service.CalculerAsync(1);

        Assert.Equal([101, 102, 103], classement.Scratch.Select(l => l.Coureur.Dossard));
        Assert.Equal((TimeSpan.Zero, 1), (classement.Scratch[1].Ecart, classement.Scratch[1].EcartTours));
        // Riders without a rank come from two sources: results with a null rank (104, 105, 108)
        // and non-starters with no result at all (106).
        Assert.Equal([105, 106, 108, 104], classement.HorsClassement.Select(c => c.Dossard));
        Assert.Equal(["Junior", "Senior"], classement.ParCategorie.Select(g => g.Cle));
        // Ranks are renumbered within each category. Senior riders with scratch ranks 1 and 3
        // become 1 and 2.
        Assert.Equal([1, 2], classement.ParCategorie[1].Lignes.Select(l => l.Rang));
        Assert.Empty(classement.Equipes);
    }
}

/// <summary>Dépôt factice : toute méthode appelée rend la même réponse.</summary>
public class Faux<T> : DispatchProxy where T : class
{
    private object? _reponse;

    public static T Rendant(object? reponse)
    {
        // Create returns the interface type, so the cast through object is needed to reach the
        // proxy and set its response.
        var faux = Create<T, Faux<T>>();
        ((Faux<T>)(object)faux)._reponse = reponse;
        return faux;
    }

    /// <summary>
    /// The method is ignored. An async member must therefore be given a Task of exactly its return
    /// type, or the caller's cast fails.
    /// </summary>
    protected override object? Invoke(MethodInfo? methode, object?[]? arguments) => _reponse;
}
