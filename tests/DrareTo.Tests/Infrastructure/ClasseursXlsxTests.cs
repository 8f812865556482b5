/*
 * Writes workbooks with the export classes and reads them back with ClosedXML, comparing cell text
 * row by row through Ligne. Each test instance gets its own temporary folder, which Dispose
 * deletes; CicleWebExport instead returns bytes that are read from a memory stream.
 */
using ClosedXML.Excel;
using DrareTo.Application.Classements;
using DrareTo.Application.Depart;
using DrareTo.Application.Imports;
using DrareTo.Application.Reporting;
using DrareTo.Infrastructure.Export;

namespace DrareTo.Tests.Infrastructure;

/// <summary>Classeurs écrits par le programme : classements, pendule des départs, résultats CICLE.</summary>
public class ClasseursXlsxTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test writes into its own folder.
    /// </summary>
    private readonly string _dossier = Directory.CreateTempSubdirectory("drareto-xlsx-").FullName;

    public void Dispose() => Directory.Delete(_dossier, recursive: true);

    private static readonly EnTeteClassement Entete = new("GP de Test", "Lyon", new(2026, 5, 1), "C0512", "Route", "VC Organisateur");

    /// <summary>
    /// Reads columns 1 to nb of row r as the text the sheet displays, so numbers and times are
    /// compared as shown rather than as stored values.
    /// </summary>
    private static string[] Ligne(IXLWorksheet ws, int r, int nb) => Enumerable.Range(1, nb).Select(c => ws.Cell(r, c).GetFormattedString()).ToArray();

    [Fact]
    public void Les_classements_et_la_pendule_portent_leurs_lignes()
    {
        string chemin = Path.Combine(_dossier, "classement.xlsx");
        var export = new ClassementXlsxExport();
        // Rows are written from row 5, under the title in row 1, the event code in row 2 and the
        // column names in row 4.
        export.Ecrire(chemin, Entete,
        [
            new("1", 12, "DUPONT", "Jean", "VC A", "10012345678", "100001", "Seniors", "1ère", "1:02:03", "", 0),
            new("Ab", 7, "MARTIN", "Luc", "VC B", "", "100002", "Seniors", "2e", "", "", 2),
        ]);
        using (var wb = new XLWorkbook(chemin))
        {
            var ws = wb.Worksheet("Classement");
            Assert.Equal("GP de Test", ws.Cell(1, 1).GetString());
            Assert.Contains("N° C0512", ws.Cell(2, 1).GetString());
            Assert.Equal(["Rang", "Dossard", "Nom", "Prénom", "Club", "UCI Id", "N° licence", "Catégorie", "Série", "Temps", "Écart", "Tours de retard"], Ligne(ws, 4, 12));
            // The last value, 0 tours de retard, shows as an empty cell, while 2 on the next row
            // shows as 2.
            Assert.Equal(["1", "12", "DUPONT", "Jean", "VC A", "10012345678", "100001", "Seniors", "1ère", "1:02:03", "", ""], Ligne(ws, 5, 12));
            Assert.Equal(["Ab", "7", "MARTIN", "Luc", "VC B", "", "100002", "Seniors", "2e", "", "", "2"], Ligne(ws, 6, 12));
            // The UCI id column is written as text, so the 11-digit id is not turned into a
            // number.
            Assert.Equal(XLDataType.Text, ws.Cell(5, 6).DataType);
        }

        // EcrireClm overwrites the same path; each split adds a time column and a rank column
        // named after it, so two splits give 9 fixed columns, 4 split columns, Temps and Écart, 15
        // in all, with no tours-de-retard column.
        export.EcrireClm(chemin, Entete,
            [new("1", 3, "DURAND", "Eva", "VC C", "", "100003", "Dames", "", [new("5:00", 2), new("10:01", 1)], "20:00", "")],
            ["Km 5", "Km 10"]);
        using (var wb = new XLWorkbook(chemin))
        {
            var ws = wb.Worksheet("Classement");
            Assert.Equal(["Km 5", "Km 5 rg", "Km 10", "Km 10 rg", "Temps", "Écart"], Ligne(ws, 4, 15)[9..]);
            Assert.Equal(["1", "3", "DURAND", "Eva", "VC C", "", "100003", "Dames", "", "5:00", "2", "10:01", "1", "20:00", ""], Ligne(ws, 5, 15));
        }

        string pendule = Path.Combine(_dossier, "pendule.xlsx");
        // 14:00:30.600 is displayed as 14:00:31, so departure times are rounded to the second
        // rather than truncated; 14.5 hours gives 14:30:00.
        new PenduleXlsxExport().Ecrire(pendule, [new(new TimeSpan(0, 14, 0, 30, 600), 12, "DUPONT Jean", "VC A"), new(TimeSpan.FromHours(14.5), 7, "MARTIN Luc", "")]);
        using (var wb = new XLWorkbook(pendule))
        {
            var ws = wb.Worksheet("Départs");
            Assert.Equal(["Heure de départ", "Dossard", "Coureur", "Club"], Ligne(ws, 1, 4));
            Assert.Equal(["14:00:31", "12", "DUPONT Jean", "VC A"], Ligne(ws, 2, 4));
            Assert.Equal(["14:30:00", "7", "MARTIN Luc", ""], Ligne(ws, 3, 4));
        }
    }

    [Fact]
    public void Le_classeur_CICLE_reprend_l_epreuve_et_un_classe_par_ligne()
    {
        // Generer returns the workbook as a byte array instead of writing a file.
        byte[] contenu = new CicleWebExport().Generer(new CicleEpreuve("C0512-2026", "GP de Test", new(2026, 5, 1), "Route"),
        [
            new(1, 12, "10012345678", "100001", "DUPONT", "Jean", "VC A", "Seniors", "1ère"),
            new(2, 7, "", "100002", "MARTIN", "Luc", "VC B", "Seniors", ""),
        ]);

        using var wb = new XLWorkbook(new MemoryStream(contenu));
        var epreuve = wb.Worksheet("Epreuve");
        Assert.Equal(["C0512-2026", "01/05/2026", "0512202", "05"], Enumerable.Range(13, 4).Select(r => epreuve.Cell(r, 2).GetString()));
        var ws = wb.Worksheet("Resultat");
        // The title joins the event code and the race name in capitals, separated by "/ ".
        Assert.Equal("C0512-2026/ GP DE TEST", ws.Cell("A1").GetString());
        Assert.Equal(["C0512-2026", "01/05/2026", "Route"], Enumerable.Range(3, 3).Select(r => ws.Cell(r, 7).GetString()));
        Assert.Equal("Rang", ws.Cell(9, 1).GetString());
        // Results start in row 10 under the header in row 9; category and series are joined with "
        // - ", and an empty series leaves the category alone.
        Assert.Equal(["1", "12", "10012345678", "100001", "DUPONT", "Jean", "VC A", "Seniors - 1ère"], Ligne(ws, 10, 8));
        Assert.Equal(["2", "7", "", "100002", "MARTIN", "Luc", "VC B", "Seniors"], Ligne(ws, 11, 8));
        // Nothing is written past the last classified rider.
        Assert.Equal(11, ws.LastRowUsed()!.RowNumber());
    }
}
