/*
 * Checks the transponder spreadsheet export and import, and automatic assignment of transponders
 * to a race's entries by quick number. The first test writes the repository's rows with
 * TranspondeurXlsxExport and reads them back. It then reads a hand-built sheet whose header is not
 * on the first row. The second test seeds entries and transponders and runs
 * AttribuerTranspondeursAutoAsync twice.
 */
using ClosedXML.Excel;
using DrareTo.Application.Transpondeurs;
using DrareTo.Domain.Entities;
using DrareTo.Infrastructure.Export;
using DrareTo.Infrastructure.Import;
using DrareTo.Infrastructure.Persistence;

namespace DrareTo.Tests.Infrastructure;

/// <summary>Tableau des transpondeurs (export, import) et attribution automatique aux engagés.</summary>
public class TranspondeursXlsxTests
{
    [Fact]
    public async Task Le_tableau_des_transpondeurs_fait_l_aller_retour_et_se_lit_sous_des_metadonnees()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        var repo = new EfTranspondeurRepository(b.Factory);
        await repo.SaveAllAsync([new Transpondeur { Numero = "000410321796", NumeroRapide = 1 }, new Transpondeur { Numero = "98765432109876" }]);
        string chemin = Path.Combine(b.Dossier, "transpondeurs.xlsx");

        new TranspondeurXlsxExport().EcrireXlsx(chemin, (await repo.GetAllAsync()).Select(t => new LigneTranspondeur(t.NumeroRapide, t.Numero)).ToList());
        var lues = new TranspondeurXlsxImport().LireXlsx(chemin);
        // Rows come back with the transponder lacking a quick number first, not in save order, and
        // the leading zeros of 000410321796 survive the round trip.
        Assert.Equal([new LigneTranspondeur(null, "98765432109876"), new LigneTranspondeur(1, "000410321796")], lues);

        // A hand-made sheet: metadata above the header, numbers typed as numbers, no quick number column.
        using (var wb = new XLWorkbook())
        {
            var ws = wb.AddWorksheet("Puces");
            ws.Cell(1, 1).Value = "Club : VC Test";
            ws.Cell(4, 2).Value = "Numéro du TRANSPONDEUR";
            ws.Cell(5, 2).Value = 410321796;
            ws.Cell(7, 2).Value = " AB-12 ";
            wb.SaveAs(chemin);
        }
        // The header is found below the metadata on row 4, and the numeric cell is read back as
        // its digits. The empty row 6 is skipped and the spaces around AB-12 are trimmed.
        Assert.Equal([new LigneTranspondeur(null, "410321796"), new LigneTranspondeur(null, "AB-12")], new TranspondeurXlsxImport().LireXlsx(chemin));
    }

    [Fact]
    public async Task L_attribution_automatique_donne_a_chaque_dossard_la_puce_de_meme_numero_rapide()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        var course = await new EfCourseRepository(b.Factory).AddAsync(new Course { Nom = "GP", Date = new(2026, 5, 1) });
        var licencie = await new EfLicencieRepository(b.Factory).AddAsync(new Licencie { NumeroLicence = "1", Nom = "A" });
        var engagements = new EfEngagementRepository(b.Factory);
        // Bib 1 has no chip, bib 2 has an old one, and bib 3 has a chip whose quick number no
        // transponder carries.
        foreach (var (dossard, puce) in new[] { (1, (string?)null), (2, "ANCIENNE"), (3, "Z9") })
            await engagements.AddAsync(new Engagement { CourseId = course.Id, LicencieId = licencie.Id, Dossard = dossard, NumeroTranspondeur = puce });
        // Two transponders share quick number 2, and S0 has none.
        await new EfTranspondeurRepository(b.Factory).SaveAllAsync(
            [new Transpondeur { Numero = "B2", NumeroRapide = 2 }, new Transpondeur { Numero = "A1", NumeroRapide = 1 },
             new Transpondeur { Numero = "A2", NumeroRapide = 2 }, new Transpondeur { Numero = "S0" }]);

        // Three entries change. Bib 1 gets A1, bib 2 swaps its old chip for A2 (chosen over B2),
        // and bib 3 loses Z9 because no transponder has quick number 3.
        Assert.Equal(3, await engagements.AttribuerTranspondeursAutoAsync(course.Id));
        Assert.Equal(["A1", "A2", null], (await engagements.GetByCourseAsync(course.Id)).Select(e => e.NumeroTranspondeur));
        // A second run returns 0, so the count covers only entries whose chip actually changes.
        Assert.Equal(0, await engagements.AttribuerTranspondeursAutoAsync(course.Id));
    }
}
