/*
 * Checks DatabaseBootstrapper on a temporary SQLite file. A fresh file is fully migrated and
 * seeded with no backup. A restart backs up only when migrations are pending, then applies them. A
 * file that is not a database fails with a message naming its path.
 */
using DrareTo.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DrareTo.Tests.Infrastructure;

public class DatabaseBootstrapperTests
{
    [Fact]
    public async Task Une_base_neuve_est_migree_en_entier_et_seedee_sans_sauvegarde()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        await using var db = await b.Factory.CreateDbContextAsync();

        var appliquees = (await db.Database.GetAppliedMigrationsAsync()).ToList();
        // A fresh base has all 18 migrations applied, and no model change is left without a
        // migration.
        Assert.Equal(18, appliquees.Count);
        Assert.Equal("20260621203932_InitialCreate", appliquees[0]);
        Assert.Equal("20261017133111_CxValidationEntree", appliquees[^1]);
        Assert.False(db.Database.HasPendingModelChanges());

        var comites = await new EfComiteRegionalRepository(b.Factory).GetAllAsync();
        // Seeding adds the 20 regional committees but no organiser club.
        Assert.Equal(20, comites.Count);
        Assert.Contains(comites, c => c.Code == "41" && c.Nom == "Auvergne - Rhône-Alpes");

        Assert.Equal(0, await db.ClubsOrganisateurs.CountAsync());
        // A base that did not exist before gets no backup.
        Assert.False(Directory.Exists(b.Sauvegardes) && Directory.EnumerateFiles(b.Sauvegardes).Any());
    }

    [Fact]
    public async Task Un_redemarrage_ne_sauvegarde_que_si_des_migrations_attendent()
    {
        await using var b = await BaseTemporaire.CreerAsync();

        await b.Bootstrapper().InitializeAsync();
        Assert.False(Directory.Exists(b.Sauvegardes));

        // An older program version left the file one migration behind.
        await using (var db = await b.Factory.CreateDbContextAsync())
        {
            // Rolls the file back to the named migration, leaving exactly one migration pending.
            await db.GetService<IMigrator>().MigrateAsync("20261009084930_ChronoTagActif");
            Assert.Single(await db.Database.GetPendingMigrationsAsync());
        }
        await b.Bootstrapper().InitializeAsync();

        // Exactly one backup named drareto-*.db is written before the pending migration is
        // applied.
        Assert.Single(Directory.EnumerateFiles(b.Sauvegardes, "drareto-*.db"));
        await using (var db = await b.Factory.CreateDbContextAsync())
        {
            Assert.Empty(await db.Database.GetPendingMigrationsAsync());
        }
        // Checkpoint moves the write-ahead log into the main file, leaving the -wal file empty.
        b.Bootstrapper().Checkpoint();
        Assert.Equal(0, new FileInfo(b.Chemin + "-wal").Length);
    }

    [Fact]
    public async Task Un_fichier_illisible_donne_un_message_pour_l_utilisateur()
    {
        // Vide gives the folder without migrating, so the test can first put a non-database file
        // at the base path.
        await using var b = BaseTemporaire.Vide();
        await File.WriteAllTextAsync(b.Chemin, "ceci n'est pas une base SQLite, ceci n'est pas une base SQLite");

        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => b.Bootstrapper().InitializeAsync());
        Assert.Contains(b.Chemin, ex.Message);
    }
}
