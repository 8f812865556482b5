using DrareTo.Application.Engagements;
using DrareTo.Application.Reporting;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;

namespace DrareTo.Tests.Application;

public class EngagementsTests
{
    [Fact]
    public void Eligibilite_selon_categories_et_series_de_la_course()
    {
        // " CADETS " matches "Cadets" after trimming, ignoring case.
        Assert.Equal(new EligibiliteResultat(true, null), ControleEligibilite.Verifier(["Cadets", "Juniors"], ["1", "2"], " CADETS ", "2"));
        // An empty category list allows any category; a blank series passes even against ["1"].
        Assert.True(ControleEligibilite.Verifier([], ["1"], "Minimes", " ").Eligible);
        Assert.Equal(
            new EligibiliteResultat(false, "Coureur non éligible : catégorie « Minimes » non autorisée ; série « 3 » non autorisée."),
            ControleEligibilite.Verifier(["Cadets"], ["1"], " Minimes", "3"));
    }

    [Fact]
    public void Repartition_des_droits_et_tarifs_internet()
    {
        Engagement E(string categorie, decimal? montant = null, bool internet = false, string serie = "")
            => new() { Categorie = categorie, Serie = serie, Montant = montant, Internet = internet };

        var repartition = RepartitionDroits.Calculer(
        [
            E("U15", internet: true), E("U17", 0, true),
            E("U11"), E("Minimes", serie: "École"), E("U110"),
            E("Access 1"), E("Senior", 5, true), E("Senior", 5, true),
            E("Access 2", 7, true), E("Junior", 7, true), E("Senior", 10, true),
        ], TypeCourse.Route);

        Assert.Equal(new RepartitionDroits(2, 5, 2, 2, 2, 5, 0, RepartitionDroits.TarifU1517ParDefaut, 7m, null), repartition);
    }
}
