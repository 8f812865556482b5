using DrareTo.App.Hosting;
using DrareTo.Application.Licencies;
using DrareTo.Domain.Entities;
using DrareTo.Infrastructure.Licensing;
using DrareTo.Infrastructure.Persistence;
using DrareTo.Tests.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace DrareTo.Tests.Web;

/// <summary>Mise à jour des données et activation de licence contre stubs/ServeurClubs.</summary>
public sealed class ServeurClubsTests
{
    [Fact]
    public async Task Mise_a_jour_des_donnees_enchainee_comme_MajDonnees()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        var factory = b.Factory;
        await using var serveur = await ServeurClubsLocal.DemarrerAsync();
        var api = new HttpClubsServerApi(new HttpClient(), serveur.Config, new FileLicenseService(Path.Combine(b.Dossier, "license.key")));
        var clubs = new EfClubOrganisateurRepository(factory);
        var refs = new EfReferenceRepository(factory);
        var synchro = new SynchroLicencies(api, new EfLicencieRepository(factory), new EfParametresRepository(factory));

        // Les étapes et conversions de ShellViewModel.MajDonneesAsync, dans son ordre.
        async Task<string> MajAsync()
        {
            // Upserts count existing rows as modified even when the server sends the same data, as
            // the second pass shows.
            var c = await clubs.SynchroniserAsync((await api.GetClubsOrganisateursAsync())
                .Select(d => new ClubOrganisateur { Id = d.Id, Nom = d.Nom, CodeComite = d.Comite, Pays = d.Pays }).ToList());
            var cat = await refs.UpsertCategoriesAsync((await api.GetCategoriesAsync())
                .Select(d => new CategoriePossible { Id = d.Id, Ordre = d.Ordre, Nom = d.Nom, Abrev1 = d.Abrev1, Abrev2 = d.Abrev2, Pays = d.Pays, EstActif = d.EstActif }).ToList());
            var ser = await refs.UpsertSeriesAsync((await api.GetSeriesAsync())
                .Select(d => new SeriePossible { Id = d.Id, Ordre = d.Ordre, Nom = d.Nom, Abrev1 = d.Abrev1, Abrev2 = d.Abrev2, Pays = d.Pays, EstActif = d.EstActif }).ToList());
            var gri = await refs.UpsertGrillesAsync((await api.GetGrillesAsync())
                .Select(d => new GrilleDePrixFfc { Id = d.Id, Nom = d.Nom, OrdreClassement = d.Ordre, NombrePrix = d.NombrePrix, Pays = d.Pays }).ToList());
            var prix = await refs.UpsertPrixAsync((await api.GetPrixFederationAsync())
                .Select(d => new PrixFederation { Id = d.Id, GrilleId = d.Grille, Place = d.Place, Prix = d.Prix }).ToList());
            var lic = await synchro.SynchroniserAsync();
            // Counts read as added+/modified~/removed- for clubs, added+/modified~ for each
            // reference list, and added+/modified~/sent↑ for licenciés.
            return $"{c.Item1}+/{c.Item2}~/{c.Item3}- {cat.Item1}+/{cat.Item2}~ {ser.Item1}+/{ser.Item2}~ "
                + $"{gri.Item1}+/{gri.Item2}~ {prix.Item1}+/{prix.Item2}~ {lic.Ajoutes}+/{lic.Modifies}~/{lic.Envoyes}↑";
        }

        // On an empty base everything the stub serves is added: 4 clubs, 5 categories, 3 series, 2
        // grilles, 4 prix, 3 licenciés.
        Assert.Equal("4+/0~/0- 5+/0~ 3+/0~ 2+/0~ 4+/0~ 3+/0~/0↑", await MajAsync());
        await using (var db = await factory.CreateDbContextAsync())
        {
            Assert.Equal("UC Chambéry", (await db.ClubsOrganisateurs.SingleAsync(c => c.Id == 1102)).Nom);
            Assert.Equal(50.00m, (await db.PrixFederation.SingleAsync(p => p.Id == 100)).Prix);
            Assert.Equal("BERNARD", (await db.Licencies.SingleAsync(l => l.UciId == "10012345602")).Nom);
            // The sync cursor takes the value the stub reports. That cursor is what stops the
            // second pass from fetching licenciés again.
            Assert.Equal(new DateTimeOffset(2026, 10, 1, 8, 0, 0, TimeSpan.Zero), (await db.Parametres.SingleAsync()).DerniereSyncLicencies);
        }
        // Second passage : des mises à jour, aucun ajout ; le curseur ne redemande pas les licenciés.
        Assert.Equal("0+/4~/0- 0+/5~ 0+/3~ 0+/2~ 0+/4~ 0+/0~/0↑", await MajAsync());
    }

    [Fact]
    public async Task Activation_refusee_par_le_serveur_et_cle_vide()
    {
        await using var serveur = await ServeurClubsLocal.DemarrerAsync();
        // Le refus n'écrit aucun fichier de licence : ce chemin reste vide.
        var chemin = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".key");
        var licence = new FileLicenseService(chemin);
        var activation = new ActivationService(new HttpClient(), licence, serveur.Url + "/licence/activation", "empreinte-test");

        var refus = await activation.ActiverAsync("ABCD-EFGH-IJKL");
        Assert.False(refus.EstValide);
        // The HTTP status is put in front of the server's own message.
        Assert.Equal("Activation refusée (401) : Clé d'activation refusée : ce serveur de remplacement ne délivre aucune licence.", refus.Message);
        // A key made only of spaces counts as empty.
        Assert.Equal("Clé d'activation vide.", (await activation.ActiverAsync("  ")).Message);
        // A refused request comes back as a false result with a message, not as an exception.
        var demande = await activation.EnvoyerDemandeAsync("VC Annecy", "club@example.org", "", "");
        Assert.False(demande.Item1);
        Assert.StartsWith("Échec de l'envoi (403) : Demande refusée", demande.Item2);
        Assert.False(File.Exists(chemin));
        // After a refusal the license state stays invalid.
        Assert.False(licence.Etat.EstValide);
    }
}
