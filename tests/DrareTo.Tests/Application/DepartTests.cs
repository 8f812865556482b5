using DrareTo.Application.Depart;
using DrareTo.Domain.Entities;

namespace DrareTo.Tests.Application;

public class DepartTests
{
    [Fact]
    public void Decalages_par_categorie_et_serie_sans_temps_negatif()
    {
        var decalages = DecalagesDepart.Construire(
            [new CategorieCourse { Libelle = "Cadets", DecalageSecondes = 60 }, new CategorieCourse { Libelle = "Minimes", DecalageSecondes = 0 }],
            [new SerieCourse { Libelle = "Série 3", DecalageSecondes = -30 }]);

        // 60 + (−30) = 30 s; labels match trimmed, ignoring case and accents.
        Assert.Equal(TimeSpan.FromSeconds(30), decalages.Pour(" cadets ", "SERIE 3"));
        Assert.Equal(TimeSpan.FromSeconds(160), decalages.Appliquer(TimeSpan.FromSeconds(100), "Cadets", null));
        // 10 + 0 − 30 = −20 s, clamped to zero.
        Assert.Equal(TimeSpan.Zero, decalages.Appliquer(TimeSpan.FromSeconds(10), "Minimes", "Série 3"));
        Assert.True(decalages.Existent);
        Assert.False(DecalagesDepart.Construire([new CategorieCourse { Libelle = "Minimes" }], []).Existent);
    }

    [Fact]
    public void Heures_de_depart_regulieres_puis_derniers_espaces()
    {
        static TimeSpan m(int minutes) => TimeSpan.FromMinutes(minutes);
        // The last 2 starters are spaced 2 min apart, after regular 1 min steps from 600.
        Assert.Equal([m(600), m(601), m(602), m(604), m(606)], HeuresDepart.Attribuer(5, m(600), m(1), 2, m(2)));
        Assert.Equal([m(0), m(1), m(2)], HeuresDepart.Attribuer(3, m(0), m(1), 2));
        // 5 late slots cover both starters, so all are spaced 2 min.
        Assert.Equal([m(0), m(2)], HeuresDepart.Attribuer(2, m(0), m(1), 5, m(2)));
        Assert.Empty(HeuresDepart.Attribuer(0, m(0), m(1)));
    }

    [Fact]
    public void Heure_precise_analyse_saisie()
    {
        Assert.True(HeurePrecise.TryAnalyser("10:05:30,5", out var h));
        // A comma works as the decimal mark, so ",5" gives 500 ms.
        Assert.Equal(new TimeSpan(0, 10, 5, 30, 500), h);
        Assert.True(HeurePrecise.TryAnalyser(" 5:07 ", out h));
        // Two fields read as minutes and seconds.
        Assert.Equal(new TimeSpan(0, 0, 5, 7), h);
        // More than three fraction digits is rejected.
        Assert.False(HeurePrecise.TryAnalyser("10:05:30.5001", out _));
        Assert.False(HeurePrecise.TryAnalyser("75:00", out _));
        Assert.False(HeurePrecise.TryAnalyser("24:00:00", out _));
        Assert.False(HeurePrecise.TryAnalyser("10:-5:30", out _));
        Assert.False(HeurePrecise.TryAnalyser("1030", out _));
    }

    [Fact]
    public void Heure_precise_masque_et_formats()
    {
        Assert.Equal("10:05:3", HeurePrecise.Masquer("10053"));
        // Fraction digits beyond three are cut, not rounded.
        Assert.Equal("10:05:30.500", HeurePrecise.Masquer("10:05:30.5001"));
        Assert.Equal("09:05:30.040", HeurePrecise.Formater(new TimeSpan(0, 9, 5, 30, 40)));
        // 184,562 ms is 3 min 4.562 s; hours appear only when non-zero.
        Assert.Equal("+03:04.562", HeurePrecise.FormaterEcart(TimeSpan.FromMilliseconds(184_562)));
        Assert.Equal("+01:00:00.000", HeurePrecise.FormaterEcart(TimeSpan.FromHours(1)));
        Assert.Equal("", HeurePrecise.FormaterEcart(TimeSpan.Zero));
        // The duration shows 26 hours rather than wrapping at a day.
        Assert.Equal("26:00:01.000", HeurePrecise.FormaterDuree(new TimeSpan(1, 2, 0, 1)));
    }
}
