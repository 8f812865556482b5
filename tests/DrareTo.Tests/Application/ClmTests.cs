using DrareTo.Application.Classements;
using DrareTo.Domain.Entities;

namespace DrareTo.Tests.Application;

public class ClmTests
{
    private static TimeSpan S(int secondes) => TimeSpan.FromSeconds(secondes);

    [Fact]
    public void Classement_clm_rang_a_chaque_intermediaire_et_ecart_au_premier()
    {
        var lignes = ClassementClm.Classer(
        [
            new CoureurClm(1, "A", null, null, null, null, [S(180), S(360)], S(600), 40),
            new CoureurClm(2, "B", null, null, null, null, [S(170)], S(630), null),
            new CoureurClm(3, "C", null, null, null, null, [S(190), S(350)], S(660), null),
        ]);

        // Finals of 600, 630 and 660 s give ranks 1, 2 and 3. At the first split, B's 170 s puts B
        // first.
        Assert.Equal([1, 2, 3], lignes.Select(l => l.Rang));
        Assert.Equal([2, 1, 3], lignes.Select(l => l.Inters[0].Rang));
        // B has a single split, so only A (360) and C (350) are ranked at the second split, C
        // first.
        Assert.Equal([2, 1], lignes.Where(l => l.Inters.Count > 1).Select(l => l.Inters[1].Rang));
        // 660 − 600 = 60 s behind the leader.
        Assert.Equal(S(60), lignes[2].Ecart);
        Assert.Empty(ClassementClm.Classer([]));
    }

    [Fact]
    public void Distance_par_categorie_sinon_serie_sinon_course_et_km_au_tour()
    {
        var course = new Course
        {
            DistanceKm = 30, NombreDeToursClm = 3,
            Categories = [new() { Libelle = "Cadets", DistanceKm = 12 }, new() { Libelle = "Juniors", DistanceKm = 0 }],
            Series = [new() { Libelle = "Série 2", DistanceKm = 18 }],
        };
        var distances = DistancesClm.Construire(course);

        // Category labels match trimmed and case-insensitively. Cadets' 12 km takes precedence
        // over the series' 18 km.
        Assert.Equal(12, distances.Totale("  CADETS ", "Série 2"));
        // Juniors' 0 km falls through to the series; "serie 2" matches "Série 2" despite accent
        // and case.
        Assert.Equal(18, distances.Totale("Juniors", "serie 2"));
        Assert.Equal(30, distances.Totale("Minimes", "3"));
        // 12 km over 3 laps gives 4 km for lap 1, and lap 9 gives the full 12.
        Assert.Equal(4, distances.AuTour(1, "Cadets", ""));
        Assert.Equal(12, distances.AuTour(9, "Cadets", ""));
        Assert.Null(DistancesClm.Aucune.AuTour(1, "Cadets", "1"));
    }

    [Fact]
    public void Vitesse_moyenne()
    {
        Assert.Equal(40, VitesseMoyenne.KmH(20, TimeSpan.FromMinutes(30)));
        Assert.Null(VitesseMoyenne.KmH(20, TimeSpan.Zero));
        Assert.Null(VitesseMoyenne.KmH(0, TimeSpan.FromMinutes(30)));
        // Two decimals with a dot.
        Assert.Equal("42.86", VitesseMoyenne.Formater(42.857));
        Assert.Equal("", VitesseMoyenne.Formater(null));
    }
}
