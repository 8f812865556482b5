using ClosedXML.Excel;
using DrareTo.Application.Depart;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;
using DrareTo.Infrastructure.Depart;
using DrareTo.Infrastructure.Persistence;
using DrareTo.Tests.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace DrareTo.Tests.Web;

/// <summary>Grilles CX et rankings contre stubs/ServeurClubs.</summary>
public sealed class GrilleCxTests
{
    /// <summary>
    /// Single fails the test if the name is missing from RankingCx.Fichiers or listed twice.
    /// </summary>
    private static FichierRankingCx Fichier(string nom) => RankingCx.Fichiers.Single(f => f.NomFichier == nom);

    /// <summary>Une course de cyclo-cross et ses engagés (dossard, UCI ID).</summary>
    private static async Task<int> CourseAsync(IDbContextFactory<DrareToDbContext> factory, params (int Dossard, string Uci)[] engages)
    {
        await using var db = await factory.CreateDbContextAsync();
        var course = new Course { Nom = "CX de test", Date = new DateOnly(2026, 11, 8), Type = TypeCourse.CycloCross };
        foreach (var (dossard, uci) in engages)
            course.Engagements.Add(new Engagement
            {
                Dossard = dossard,
                Licencie = new Licencie { NumeroLicence = "L" + uci, Nom = "NOM" + dossard, Prenom = "Prénom", UciId = uci },
            });
        db.Courses.Add(course);
        await db.SaveChangesAsync();
        return course.Id;
    }

    /// <summary>
    /// Dossards 1 to n with UCI IDs made of "100000000" plus the two-digit index, e.g. 7 gives
    /// "10000000007"; past 99 the ID gains a digit.
    /// </summary>
    private static (int, string)[] Engages(int n) => Enumerable.Range(1, n).Select(i => (i, $"100000000{i:00}")).ToArray();

    [Fact]
    public async Task Grille_avec_ranking_publie_puis_hors_ligne_avec_la_copie()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        var factory = b.Factory;
        var courseId = await CourseAsync(factory, Engages(12));
        var serveur = await ServeurClubsLocal.DemarrerAsync();
        var service = new GrilleCxService(factory, new HttpClient(), serveur.Config, Path.Combine(b.Dossier, "copies"));
        var import = new RankingCxImport(service);
        // The UCI ID is spaced out here yet must match "10000000007" (dossard 7), which the grid
        // then places first as "UCI 1".
        await import.PublierAsync(Fichier("IndividualRanking.xlsx"), [new(1, "100 000 000 07", "NOM7", "900")]);
        await import.PublierAsync(Fichier("grille_hommes_seniors.xlsx"),
            [new(1, "10000000003", "NOM3", "50"), new(2, "10000000007", "NOM7", "40"), new(3, "10000000011", "NOM11", "30")]);

        var grille = await service.ConstruireAsync(courseId, TypeGrilleCx.HommesSeniorsU23);

        Assert.False(grille.RankingAbsent);
        Assert.Null(grille.RankingHorsLigneDu);
        // Dossard 7 also holds rank 2 in the category file but is already placed, so 11 follows
        // with its own rank, "Ranking 3".
        Assert.Equal([7, 3, 11], grille.Lignes.Take(3).Select(l => l.Dossard));
        Assert.Equal(["UCI 1", "Ranking 1", "Ranking 3"], grille.Lignes.Take(3).Select(l => l.Ranking));
        Assert.All(grille.Lignes.Skip(3), l => Assert.Equal("Tirage au sort", l.Ranking));
        Assert.Equal(Enumerable.Range(1, 12), grille.Lignes.Select(l => l.Dossard).Order());
        Assert.Equal([1, 1, 1, 1, 1, 1, 1, 1, 2, 2, 2, 2], grille.Lignes.Select(l => l.Ligne));
        // The built grid is stored, and GetAsync returns it in the same order.
        Assert.Equal(grille.Lignes.Select(l => l.Dossard), (await service.GetAsync(courseId)).Select(l => l.Dossard));

        // Serveur arrêté : la copie téléchargée sur ce poste sert, et la grille le dit.
        await serveur.DisposeAsync();
        // Same course and type as above, now read from the copy kept under "copies".
        var horsLigne = await service.ConstruireAsync(courseId, TypeGrilleCx.HommesSeniorsU23);
        Assert.NotNull(horsLigne.RankingHorsLigneDu);
        Assert.Equal([7, 3, 11], horsLigne.Lignes.Take(3).Select(l => l.Dossard));
        // Rebuilding replaces the stored grid rather than adding to it, so there are still 12
        // lines.
        Assert.Equal(12, (await service.GetAsync(courseId)).Count);
        // Sans copie, l'erreur du serveur injoignable remonte.
        await Assert.ThrowsAsync<HttpRequestException>(() => service.ConstruireAsync(courseId, TypeGrilleCx.FemmesU17));
    }

    [Fact]
    public async Task Grille_sans_ranking_publie_est_un_tirage_et_sans_ranking_suit_les_dossards()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        var factory = b.Factory;
        // Dossards are given out of order, so dossard order and insertion order differ.
        var courseId = await CourseAsync(factory, [(30, "10000000001"), (4, "10000000002"), (17, "10000000003")]);
        await using var serveur = await ServeurClubsLocal.DemarrerAsync();
        var service = new GrilleCxService(factory, new HttpClient(), serveur.Config, Path.Combine(b.Dossier, "copies"));
        Assert.False(await service.ExisteAsync(courseId));

        // No ranking is published for this type, so the order is drawn and only the set of
        // dossards is checked.
        var tirage = await service.ConstruireAsync(courseId, TypeGrilleCx.HommesU19);
        Assert.True(tirage.RankingAbsent);
        Assert.Equal([4, 17, 30], tirage.Lignes.Select(l => l.Dossard).Order());
        Assert.All(tirage.Lignes, l => Assert.Equal("Tirage au sort", l.Ranking));

        // SansRanking is not a missing ranking: the flag stays false and the dossards come out in
        // ascending order.
        var sans = await service.ConstruireAsync(courseId, TypeGrilleCx.SansRanking);
        Assert.False(sans.RankingAbsent);
        Assert.Equal([4, 17, 30], sans.Lignes.Select(l => l.Dossard));
        Assert.Equal([4, 17, 30], (await service.GetAsync(courseId)).Select(l => l.Dossard));
    }

    [Fact]
    public async Task Dossards_redonnes_dans_l_ordre_de_la_grille()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        var factory = b.Factory;
        var courseId = await CourseAsync(factory, [(9, "10000000001"), (5, "10000000002"), (7, "10000000003"), (20, "10000000004")]);
        await using var serveur = await ServeurClubsLocal.DemarrerAsync();
        var service = new GrilleCxService(factory, new HttpClient(), serveur.Config, Path.Combine(b.Dossier, "copies"));
        // The ranking order (UCI …01 to …04) belongs to dossards 9, 5, 7, 20, and that is the grid
        // order.
        await new RankingCxImport(service).PublierAsync(Fichier("grille_femmes_u15.xlsx"),
            [new(1, "10000000001", "A", ""), new(2, "10000000002", "B", ""), new(3, "10000000003", "C", ""), new(4, "10000000004", "D", "")]);
        await service.ConstruireAsync(courseId, TypeGrilleCx.FemmesU15);
        // Engagé après la construction : hors grille, il garde son dossard.
        await using (var db = await factory.CreateDbContextAsync())
        {
            // This licencié has no UciId, so it reads back as null and lands under the "hors
            // grille" key.
            db.Engagements.Add(new Engagement { CourseId = courseId, Dossard = 6, Licencie = new Licencie { NumeroLicence = "L6", Nom = "E" } });
            await db.SaveChangesAsync();
        }

        // The grid's own dossards, sorted as 5, 7, 9, 20, are handed out in grid order. Dossard 20
        // already matches, hence 3 changes, and dossard 6 is left alone.
        Assert.Equal(3, await service.ReattribuerDossardsAsync(courseId));

        Assert.Equal([5, 7, 9, 20], (await service.GetAsync(courseId)).Select(l => l.Dossard));
        await using var lecture = await factory.CreateDbContextAsync();
        var parUci = (await lecture.Engagements.Where(e => e.CourseId == courseId)
            .Select(e => new { e.Licencie.UciId, e.Dossard }).ToListAsync())
            .ToDictionary(e => e.UciId ?? "hors grille", e => e.Dossard);
        Assert.Equal(5, parUci["10000000001"]);
        Assert.Equal(7, parUci["10000000002"]);
        Assert.Equal(9, parUci["10000000003"]);
        Assert.Equal(20, parUci["10000000004"]);
        Assert.Equal(6, parUci["hors grille"]);
        // A second pass finds every dossard in place and changes none.
        Assert.Equal(0, await service.ReattribuerDossardsAsync(courseId));
    }

    [Fact]
    public async Task Ranking_analyse_publie_relu_puis_vide()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        var chemin = Path.Combine(b.Dossier, "ranking.xlsx");
        using (var wb = new XLWorkbook())
        {
            var ws = wb.Worksheets.Add("Classement");
            ws.Cell(1, 1).Value = "Ranking CX Aura — hommes seniors";
            ws.Cell(3, 1).Value = "Rang"; ws.Cell(3, 2).Value = "Nom"; ws.Cell(3, 3).Value = "UCI ID"; ws.Cell(3, 4).Value = "Points";
            object[][] lignes =
            [
                [1, "MARTIN Lucas", 10012345601, 120], [2, "BERNARD Chloé", "100 123 456 02", "95,5"],
                ["", "SANS RANG", "10012345609", 3], [4, "SANS UCI", "", 2], [5, "DOUBLE", "10012345601", 1],
                [6, "PETIT Hugo", "10012345603", 80],
            ];
            for (int i = 0; i < lignes.Length; i++)
                for (int c = 0; c < 4; c++) ws.Cell(4 + i + (i >= 3 ? 1 : 0), c + 1).Value = XLCellValue.FromObject(lignes[i][c]);
            wb.SaveAs(chemin);
        }
        await using var serveur = await ServeurClubsLocal.DemarrerAsync();
        var grilles = new GrilleCxService(b.Factory, new HttpClient(), serveur.Config);
        var import = new RankingCxImport(grilles);
        var fichier = Fichier("grille_hommes_u17.xlsx");

        var analyse = import.Analyser(chemin);
        // The numeric cell and the spaced ID both come out as 11 digits. A missing rank, a missing
        // UCI ID and a repeated ID drop three rows.
        Assert.Equal(["10012345601", "10012345602", "10012345603"], analyse.Entrees.Select(e => e.UciId));
        // Points stay as text, decimal comma included.
        Assert.Equal(new EntreeRankingCx(2, "10012345602", "BERNARD Chloé", "95,5"), analyse.Entrees[1]);
        Assert.Equal(3, analyse.LignesIgnorees);
        Assert.Equal(3, analyse.Alertes.Count);
        // The third alert is the repeat of the first rider's ID.
        Assert.Contains("10012345601", analyse.Alertes[2]);

        // Nothing has been published for this file yet.
        Assert.Null(await import.LirePublieAsync(fichier));
        await import.PublierAsync(fichier, analyse.Entrees);
        var publie = await import.LirePublieAsync(fichier);
        Assert.Equal(3, publie!.Coureurs);
        Assert.NotNull(publie.DeposeLe);
        await import.ViderAsync(fichier);
        // Emptying leaves a published file with no riders, unlike the null seen before the first
        // publication.
        Assert.Equal(0, (await import.LirePublieAsync(fichier))!.Coureurs);
        // Un fichier présent mais illisible.
        await grilles.EnvoyerAsync(fichier.NomFichier, new MemoryStream("pas un classeur"u8.ToArray()));
        await Assert.ThrowsAsync<InvalidDataException>(() => import.LirePublieAsync(fichier));
    }
}
