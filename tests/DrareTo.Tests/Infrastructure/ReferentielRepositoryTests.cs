/*
 * Exercises the EF repositories for reference data: central licence-holder import, the single
 * settings row, federation reference upserts, organising-club synchronisation and the mail address
 * book. Each test creates its own BaseTemporaire and disposes it at the end, so no data carries
 * over between tests. The counts that each bulk call returns are part of what is checked,
 * alongside what is read back afterwards.
 */
using DrareTo.Application.Licencies;
using DrareTo.Domain.Entities;
using DrareTo.Infrastructure.Persistence;

namespace DrareTo.Tests.Infrastructure;

public class ReferentielRepositoryTests
{
    [Fact]
    public async Task Licencies_integres_depuis_la_base_centrale_par_uci_puis_mis_a_jour()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        var licencies = new EfLicencieRepository(b.Factory);
        // Every call builds a record with the same UCI id and licence number, varying only the
        // name and club, so all three imports target one holder.
        LicencieCentral Central(string nom, string club) =>
            new("10012345678", "4401234", nom, "Bernard", new DateOnly(1990, 1, 2), "M", "FRA", "Senior", club);

        // The pair reads as (inserted, updated). The second import differs only by the club's case
        // and spacing and counts as neither. The third changes the name and updates the existing
        // holder rather than adding a second one.
        Assert.Equal((1, 0), await licencies.IntegrerDepuisCentralAsync([Central("HINAULT", "VC Rennes")]));
        Assert.Equal((0, 0), await licencies.IntegrerDepuisCentralAsync([Central("HINAULT", "vc  RENNES")]));
        Assert.Equal((0, 1), await licencies.IntegrerDepuisCentralAsync([Central("HINAULT-B", "VC Rennes")]));

        var l = await licencies.GetByNumeroAsync("4401234");
        Assert.Equal(("HINAULT-B", "10012345678"), (l!.Nom, l.UciId));
        Assert.Equal(l.Id, (await licencies.GetByUciIdAsync("10012345678"))!.Id);
        // Only one club exists after three imports, so the "vc  RENNES" spelling was matched to
        // the existing club instead of creating a new one.
        Assert.Single(await new EfCourseRepository(b.Factory).GetClubsAsync());
    }

    [Fact]
    public async Task Parametres_ligne_unique_creee_puis_enregistree_pied_de_page_facultatif()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        var repo = new EfParametresRepository(b.Factory);

        // GetAsync on an empty database still returns a row with Id 1, so the settings row exists
        // from the first read.
        var p = await repo.GetAsync();
        Assert.Equal(1, p.Id);
        // Null is a valid footer and must survive the save and the reload.
        p.PiedDePage = null;
        p.DecoderPort = 3097;
        await repo.SaveAsync(p);

        var relu = await repo.GetAsync();
        Assert.Null(relu.PiedDePage);
        Assert.Equal(3097, relu.DecoderPort);
    }

    [Fact]
    public async Task Referentiels_ffc_upsert_compte_inserees_et_mises_a_jour()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        var repo = new EfReferenceRepository(b.Factory);

        // The pair is (inserted, updated), keyed on Id. The second call updates Id 2 and inserts
        // Id 3; Id 1, absent from the list, is neither counted nor reported.
        Assert.Equal((2, 0), await repo.UpsertCategoriesAsync(
            [new CategoriePossible { Id = 1, Nom = "Seniors" }, new CategoriePossible { Id = 2, Nom = "Juniors" }]));
        Assert.Equal((1, 1), await repo.UpsertCategoriesAsync(
            [new CategoriePossible { Id = 2, Nom = "Juniors H" }, new CategoriePossible { Id = 3, Nom = "Cadets" }]));
        Assert.Equal((1, 0), await repo.UpsertSeriesAsync([new SeriePossible { Id = 9, Nom = "Pass'Cyclisme" }]));
        Assert.Equal((1, 0), await repo.UpsertGrillesAsync([new GrilleDePrixFfc { Id = 4, Nom = "Grille 4" }]));
        Assert.Equal((1, 0), await repo.UpsertPrixAsync([new PrixFederation { Id = 5, GrilleId = 4, Place = 1, Prix = 30m }]));
    }

    [Fact]
    public async Task Clubs_organisateurs_synchronises_ajoutes_modifies_retires_et_filtres()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        var repo = new EfClubOrganisateurRepository(b.Factory);

        // The triple is (added, modified, removed). The second list renames 10, adds 12 and omits
        // 11, which is removed.
        Assert.Equal((2, 0, 0), await repo.SynchroniserAsync(
            [new ClubOrganisateur { Id = 10, Nom = "VC Lyon", CodeComite = 41 }, new ClubOrganisateur { Id = 11, Nom = "UC Brest", CodeComite = 43 }]));
        Assert.Equal((1, 1, 1), await repo.SynchroniserAsync(
            [new ClubOrganisateur { Id = 10, Nom = "VC Lyon Vaulx", CodeComite = 41 }, new ClubOrganisateur { Id = 12, Nom = "AC Bron", CodeComite = 41 }]));

        // With no argument every club comes back sorted by name, not by Id (12 before 10). With a
        // code, results are filtered on CodeComite, and 43 is empty once club 11 is gone.
        Assert.Equal(["AC Bron", "VC Lyon Vaulx"], (await repo.GetAsync()).Select(c => c.Nom));
        Assert.Empty(await repo.GetAsync(43));
        Assert.Equal(2, (await repo.GetAsync(41)).Count);
    }

    [Fact]
    public async Task Carnet_d_adresses_ajout_modification_suppression_et_remplacement()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        var repo = new EfAdresseMailRepository(b.Factory);

        // SaveAsync without an Id inserts and returns the entity with its new Id. With an existing
        // Id, as two lines below, it overwrites that row.
        var a = await repo.SaveAsync(new AdresseMail { Nom = "Comité", Mail = "comite@example.org" });
        var c = await repo.SaveAsync(new AdresseMail { Nom = "Presse", Mail = "presse@example.org" });
        await repo.SaveAsync(new AdresseMail { Id = a.Id, Nom = "Comité AURA", Mail = "aura@example.org" });
        await repo.DeleteAsync(c.Id);
        var lu = Assert.Single(await repo.GetAllAsync());
        Assert.Equal(("Comité AURA", "aura@example.org"), (lu.Nom, lu.Mail));

        // The result is the number of addresses written, and afterwards only the supplied ones
        // remain, listed in the order given. The one reusing a's Id and the one without an Id are
        // both kept.
        Assert.Equal(2, await repo.ReplaceAllAsync(
            [new AdresseMail { Id = a.Id, Nom = "Un", Mail = "un@example.org" }, new AdresseMail { Nom = "Deux", Mail = "deux@example.org" }]));
        Assert.Equal(["un@example.org", "deux@example.org"], (await repo.GetAllAsync()).Select(m => m.Mail));
    }
}
