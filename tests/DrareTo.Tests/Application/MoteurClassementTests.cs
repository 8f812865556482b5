using DrareTo.Application.Classements;
using DrareTo.Domain.Enums;

namespace DrareTo.Tests.Application;

public class MoteurClassementTests
{
    private static CoureurArrivee C(int dossard, int tours, int secondes, StatutCoureur statut = StatutCoureur.EnCourse,
        string club = "VC Lyon", int ordre = 0)
        => new(dossard, dossard, $"Coureur {dossard}", club, "Senior", "1", tours, TimeSpan.FromSeconds(secondes), statut, ordre);

    [Fact]
    public void Classe_par_tours_puis_temps_et_ecarte_les_non_classables()
    {
        var lignes = MoteurClassement.ClasserParToursPuisTemps(
        [
            C(1, 10, 3600), C(2, 11, 3700), C(3, 10, 3500), C(4, 11, 3650),
            C(5, 11, 3000, StatutCoureur.Abandon), C(6, 11, 3000, StatutCoureur.NonPartant),
        ]);

        Assert.Equal([4, 2, 3, 1], lignes.Select(l => l.Coureur.Dossard));
        Assert.Equal(TimeSpan.FromSeconds(50), lignes[1].Ecart);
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
}
