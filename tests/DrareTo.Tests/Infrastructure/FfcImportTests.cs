/*
 * Builds an engagés workbook in memory and runs EfFfcImportService on it. AnalyserAsync reads the
 * rows into a preview checked against the target race. ImporterAsync then writes entries with
 * consecutive bibs from a chosen start. The test seeds licensees and one existing entry, so the
 * import has to match riders by licence or UCI id, skip riders already entered and refuse a bib
 * range that overlaps a taken bib.
 */
using ClosedXML.Excel;
using DrareTo.Application.Imports;
using DrareTo.Domain.Entities;
using DrareTo.Infrastructure.Import;
using DrareTo.Infrastructure.Persistence;

namespace DrareTo.Tests.Infrastructure;

/// <summary>Fichier des engagés FFC (AdminEngage) : analyse puis import dans une course.</summary>
public class FfcImportTests
{
    /// <summary>
    /// The event number and name go in A1, the column names in row 3 and the given rows from row 4;
    /// the stream is rewound so the reader starts at its beginning.
    /// </summary>
    private static MemoryStream Fichier(params string[][] lignes)
    {
        using var wb = new XLWorkbook();
        var ws = wb.AddWorksheet("Engagés");
        ws.Cell(1, 1).Value = "C0512: GP de Test";
        string[] entetes = ["Nom", "Prénom", "Licence FFC", "UCI ID", "Club", "Catégorie", "Sous Catégorie", "Âge", "Dossard", "Coût"];
        for (int c = 0; c < entetes.Length; c++) ws.Cell(3, c + 1).Value = entetes[c];
        for (int r = 0; r < lignes.Length; r++)
            for (int c = 0; c < lignes[r].Length; c++) ws.Cell(4 + r, c + 1).Value = lignes[r][c];
        var flux = new MemoryStream();
        wb.SaveAs(flux);
        flux.Position = 0;
        return flux;
    }

    [Fact]
    public async Task Le_fichier_FFC_est_analyse_puis_importe_avec_ses_dossards()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        var course = await new EfCourseRepository(b.Factory).AddAsync(new Course { Nom = "GP", CodeEpreuve = "C0999", Date = new(2026, 5, 1) });
        var licencies = new EfLicencieRepository(b.Factory);
        var connu = await licencies.AddAsync(new Licencie { NumeroLicence = "100001", Nom = "CONNU", Prenom = "Ana" });
        // Stored under another licence number but with the UCI id of the second file row, so that
        // row has to be matched by UCI id.
        var parUci = await licencies.AddAsync(new Licencie { NumeroLicence = "ANCIEN-2", Nom = "UCI", Prenom = "Bob", UciId = "10012345678" });
        var engagements = new EfEngagementRepository(b.Factory);
        await engagements.AddAsync(new Engagement { CourseId = course.Id, LicencieId = connu.Id, Dossard = 5 });
        var service = new EfFfcImportService(b.Factory);

        var apercu = await service.AnalyserAsync(Fichier(
            ["CONNU", "Ana", "100001", "", "VC A", "Sen", "Dames", "30", "", "12,50 €"],
            ["UCI", "Bob", "100002", "10012345678", "VC B", "Sen", "Hommes", "25", "", ""],
            ["NOUVEAU", "Cid", "100003", "", "VC B", "U17", "", "16", "", "8"],
            ["NOUVEAU", "Cid", "100003", "", "VC B", "U17", "", "16", "", "8"],
            ["", "", "", "", "", "", "", "", "", ""]), course.Id);
        // The file's event number C0512 differs from the race's C0999, and the preview reports
        // both.
        Assert.Equal((true, "C0512", "C0999"), (apercu.NumeroCourseDifferent, apercu.NumeroCourseFichier, apercu.NumeroCourseCourse));
        // The repeated NOUVEAU row and the blank row are dropped, leaving three lines.
        Assert.Equal(["CONNU", "UCI", "NOUVEAU"], apercu.Lignes.Select(l => l.Nom));
        // The imported category joins Catégorie and Sous Catégorie with a space, and "12,50 €" is
        // read with a decimal comma as 12.50.
        Assert.Equal(("Sen Dames", 30, 12.50m), (apercu.Lignes[0].CategorieImport, apercu.Lignes[0].Age, apercu.Lignes[0].Montant));

        var lignes = apercu.Lignes.Select(l => new FfcEngageImport(l.Nom, l.Prenom, l.Club, l.LicenceFfc, l.UciId, "Seniors", "1ère", l.Montant)).ToList();
        // Bibs 4 to 6 would cover the existing bib 5: refused, nothing written.
        var refus = await service.ImporterAsync(course.Id, lignes, 4);
        // The requested range starting at 4 covers the existing bib 5, so the whole import is
        // refused.
        Assert.Equal([5], refus.DossardsEnConflit);
        Assert.Single(await engagements.GetByCourseAsync(course.Id));

        // From bib 1: CONNU is already entered with bib 5 and is ignored, but its empty amount is
        // filled with 12.50; UCI is matched by UCI id and gets bib 1, and NOUVEAU becomes a new
        // licensee with bib 2, so the ignored line uses no bib.
        var res = await service.ImporterAsync(course.Id, lignes, 1);
        Assert.Equal((2, 1, 1, true), (res.Importes, res.Ignores, res.MontantsCompletes, res.Succes));
        var engages = await engagements.GetByCourseAsync(course.Id);
        Assert.Equal([(1, parUci.Id, "Seniors"), (2, engages[1].LicencieId, "Seniors"), (5, connu.Id, null)],
            engages.Select(e => (e.Dossard, e.LicencieId, e.Categorie)));
        Assert.Equal(12.50m, engages[2].Montant);
        Assert.Equal(("100003", "NOUVEAU", "VC B"), (engages[1].Licencie.NumeroLicence, engages[1].Licencie.Nom, engages[1].Licencie.Club?.Nom));
        // The licensee matched by UCI id takes the club from the file, VC B.
        Assert.Equal("VC B", engages[0].Licencie.Club?.Nom);
    }
}
