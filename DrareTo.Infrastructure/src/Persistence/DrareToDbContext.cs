/*
 * Maps the domain entities to a relational schema through Entity Framework Core. Each DbSet
 * property calls Set<T>() on access. OnModelCreating fixes table and column names, lengths,
 * decimal types, unique indexes and the delete rule of each relationship. Several reference tables
 * use French table and column names with keys that the database never generates, and the regional
 * committees are seeded with fixed keys. Races own their categories, series, officials, entries,
 * passages and results, so deleting a race removes them with it.
 */
using Microsoft.EntityFrameworkCore;
using DrareTo.Domain.Entities;

namespace DrareTo.Infrastructure.Persistence;

public class DrareToDbContext : DbContext
{
    /// <summary>
    /// Provider and connection string come only through the options passed in, so this context is
    /// built by whoever configures DbContextOptions.
    /// </summary>
    public DrareToDbContext(DbContextOptions<DrareToDbContext> options) : base(options) { }

    // Référentiels
    public DbSet<ComiteRegional> ComitesRegionaux => Set<ComiteRegional>();
    /// <summary>
    /// Like its neighbours, this property has no setter and no field, so every access just returns
    /// Set&lt;T&gt;() for that entity type.
    /// </summary>
    public DbSet<ClubOrganisateur> ClubsOrganisateurs => Set<ClubOrganisateur>();
    public DbSet<CategoriePossible> CategoriesPossibles => Set<CategoriePossible>();
    public DbSet<SeriePossible> SeriesPossibles => Set<SeriePossible>();
    public DbSet<GrilleDePrixFfc> GrillesDePrixFfc => Set<GrilleDePrixFfc>();
    public DbSet<PrixFederation> PrixFederation => Set<PrixFederation>();
    public DbSet<AdresseMail> AdressesMail => Set<AdresseMail>();

    public DbSet<Club> Clubs => Set<Club>();
    public DbSet<Licencie> Licencies => Set<Licencie>();
    public DbSet<Course> Courses => Set<Course>();
    public DbSet<CategorieCourse> CategoriesCourse => Set<CategorieCourse>();
    public DbSet<SerieCourse> SeriesCourse => Set<SerieCourse>();
    public DbSet<Transpondeur> Transpondeurs => Set<Transpondeur>();
    public DbSet<Officiel> Officiels => Set<Officiel>();
    public DbSet<Engagement> Engagements => Set<Engagement>();
    public DbSet<Passage> Passages => Set<Passage>();
    public DbSet<ResultatEtape> ResultatsEtapes => Set<ResultatEtape>();

    public DbSet<GrilleDePrix> GrillesDePrix => Set<GrilleDePrix>();
    public DbSet<PrixGrille> PrixGrille => Set<PrixGrille>();
    public DbSet<Parametres> Parametres => Set<Parametres>();
    public DbSet<GrilleCxLigne> GrillesCx => Set<GrilleCxLigne>();
    public DbSet<FaitDeCourse> FaitsDeCourse => Set<FaitDeCourse>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The base configuration runs first so the rules below are applied after it.
        base.OnModelCreating(modelBuilder);

        modelBuilder.Entity<ComiteRegional>(e =>
        {
            // Code is text and is not derived from Id: Id 14 carries Code "60" while Id 13 carries
            // "53", so lookups by code must use Code, not Id.
            e.Property(x => x.Code).HasMaxLength(10);
            e.Property(x => x.Nom).HasMaxLength(60);
            // Liste des comités régionaux FFC (Title Case, IDs fixes 1..20).
            e.HasData(
                new ComiteRegional { Id = 1,  Code = "41", Nom = "Auvergne - Rhône-Alpes" },
                new ComiteRegional { Id = 2,  Code = "42", Nom = "Bourgogne - Franche-Comté" },
                new ComiteRegional { Id = 3,  Code = "43", Nom = "Bretagne" },
                new ComiteRegional { Id = 4,  Code = "44", Nom = "Centre Val de Loire" },
                new ComiteRegional { Id = 5,  Code = "45", Nom = "Corse" },
                new ComiteRegional { Id = 6,  Code = "46", Nom = "Grand Est" },
                new ComiteRegional { Id = 7,  Code = "47", Nom = "Haut de France" },
                new ComiteRegional { Id = 8,  Code = "48", Nom = "Ile de France" },
                new ComiteRegional { Id = 9,  Code = "49", Nom = "Normandie" },
                new ComiteRegional { Id = 10, Code = "50", Nom = "Nouvelle Aquitaine" },
                new ComiteRegional { Id = 11, Code = "51", Nom = "Occitanie" },
                new ComiteRegional { Id = 12, Code = "52", Nom = "Pays de la Loire" },
                new ComiteRegional { Id = 13, Code = "53", Nom = "Provence-Alpes-Côte d'Azur" },
                new ComiteRegional { Id = 14, Code = "60", Nom = "Guadeloupe" },
                new ComiteRegional { Id = 15, Code = "61", Nom = "Guyane" },
                new ComiteRegional { Id = 16, Code = "62", Nom = "La Réunion" },
                new ComiteRegional { Id = 17, Code = "63", Nom = "Martinique" },
                new ComiteRegional { Id = 18, Code = "64", Nom = "Mayotte" },
                new ComiteRegional { Id = 19, Code = "65", Nom = "Nouvelle Calédonie" },
                new ComiteRegional { Id = 20, Code = "66", Nom = "Polynésie"  });
        });

        modelBuilder.Entity<ClubOrganisateur>(e =>
        {
            // ValueGeneratedNever means the key inserted is whatever the caller set on Id; the
            // database does not assign one, so two new rows left with the same Id collide on save.
            e.ToTable("Club_organisateurs");
            e.Property(x => x.Id).HasColumnName("IDClub_organisateurs").ValueGeneratedNever();
            e.Property(x => x.Nom).HasColumnName("nom_du_club").HasMaxLength(150);
            // CodeComite is configured as a plain indexed column; no relationship to
            // ComiteRegional is declared in this method.
            e.Property(x => x.CodeComite).HasColumnName("comité_régional_lié");
            e.Property(x => x.Pays).HasColumnName("paysClub").HasMaxLength(3);
            e.HasIndex(x => x.CodeComite);
        });

        modelBuilder.Entity<CategoriePossible>(e =>
        {
            e.ToTable("Catégorie_possible");
            // Same pattern as the club table: explicit key, fixed column names, and a
            // three-character country code.
            e.Property(x => x.Id).HasColumnName("IDCatégorie_possible").ValueGeneratedNever();
            e.Property(x => x.Ordre).HasColumnName("ordre_catégorie_possible");
            e.Property(x => x.Nom).HasColumnName("nom_catégorie_possible").HasMaxLength(50);
            e.Property(x => x.Abrev1).HasColumnName("abrev_1_catégorie").HasMaxLength(50);
            e.Property(x => x.Abrev2).HasColumnName("abrev_2_catégorie").HasMaxLength(50);
            e.Property(x => x.Pays).HasColumnName("PaysCaté").HasMaxLength(3);
            e.Property(x => x.EstActif).HasColumnName("EstActif");
            e.Property(x => x.EstLocal).HasColumnName("EstLocal");
        });

        modelBuilder.Entity<SeriePossible>(e =>
        {
            e.ToTable("Série_possible");
            e.Property(x => x.Id).HasColumnName("IDSérie_possible").ValueGeneratedNever();
            e.Property(x => x.Ordre).HasColumnName("ordre_série_possible");
            e.Property(x => x.Nom).HasColumnName("nom_série_possible").HasMaxLength(50);
            e.Property(x => x.Abrev1).HasColumnName("Abrev_1_série").HasMaxLength(50);
            e.Property(x => x.Abrev2).HasColumnName("Abrev_2_série").HasMaxLength(50);
            e.Property(x => x.Pays).HasColumnName("PaysSerie").HasMaxLength(3);
            e.Property(x => x.EstActif).HasColumnName("EstActif");
            e.Property(x => x.EstLocal).HasColumnName("EstLocal");
        });

        modelBuilder.Entity<GrilleDePrixFfc>(e =>
        {
            e.ToTable("Grille_de_prix");
            // This reference price grid maps to its own table, separate from the GrilleDePrix
            // entity configured further down.
            e.Property(x => x.Id).HasColumnName("IDGrille_de_prix").ValueGeneratedNever();
            e.Property(x => x.Nom).HasColumnName("Nom_de_la_grille").HasMaxLength(50);
            e.Property(x => x.OrdreClassement).HasColumnName("ordre_classement");
            e.Property(x => x.NombrePrix).HasColumnName("nombre_de_prix");
            e.Property(x => x.Pays).HasColumnName("PaysGrillePrix").HasMaxLength(3);
        });

        modelBuilder.Entity<PrixFederation>(e =>
        {
            e.ToTable("Prix_fédération");
            e.Property(x => x.Id).HasColumnName("IDPrix_fédération").ValueGeneratedNever();
            // GrilleId is stored in the column named Grille_de_prix; only an index is declared
            // here, no foreign key.
            e.Property(x => x.GrilleId).HasColumnName("Grille_de_prix");
            e.Property(x => x.Place).HasColumnName("place");
            // decimal(10,2) holds ten digits with two after the point, so the largest amount is
            // 99999999.99.
            e.Property(x => x.Prix).HasColumnName("prix").HasColumnType("decimal(10,2)");
            e.HasIndex(x => x.GrilleId);
        });

        modelBuilder.Entity<AdresseMail>(e =>
        {
            e.Property(x => x.Nom).HasMaxLength(250);
            e.Property(x => x.Mail).HasMaxLength(300);
            e.Property(x => x.Type).HasMaxLength(60);
        });

        modelBuilder.Entity<Licencie>(e =>
        {
            // The unique index makes a second licensee with the same NumeroLicence fail on
            // SaveChanges.
            e.HasIndex(x => x.NumeroLicence).IsUnique();
            e.Property(x => x.NumeroLicence).HasMaxLength(20);
            e.Property(x => x.Nom).HasMaxLength(80);
            e.Property(x => x.Prenom).HasMaxLength(80);
            // SetNull clears ClubId on the licensee when its club is deleted, which needs ClubId
            // to be nullable; WithMany() declares no collection on Club.
            e.HasOne(x => x.Club).WithMany()
                .HasForeignKey(x => x.ClubId)
                .OnDelete(DeleteBehavior.SetNull);
        });

        modelBuilder.Entity<Club>(e =>
        {
            e.Property(x => x.Nom).HasMaxLength(120);
            // Deleting a committee leaves its clubs in place with ComiteRegionalId set to null.
            e.HasOne(x => x.ComiteRegional).WithMany(c => c.Clubs)
                .HasForeignKey(x => x.ComiteRegionalId).OnDelete(DeleteBehavior.SetNull);
        });

        modelBuilder.Entity<Course>(e =>
        {
            e.Property(x => x.Nom).HasMaxLength(120);
            // The race keeps existing if its organising club is deleted; only ClubOrganisateurId
            // becomes null.
            e.HasOne(x => x.ClubOrganisateur).WithMany()
                .HasForeignKey(x => x.ClubOrganisateurId).OnDelete(DeleteBehavior.SetNull);
        });

        // Référentiel des grilles de prix + prix de chaque grille.
        modelBuilder.Entity<GrilleDePrix>(e =>
        {
            e.Property(x => x.Nom).HasMaxLength(60);
            // Prices belong to their grid: deleting a GrilleDePrix deletes every PrixGrille whose
            // GrilleDePrixId points to it.
            e.HasMany(x => x.Prix).WithOne(p => p.GrilleDePrix)
                .HasForeignKey(p => p.GrilleDePrixId).OnDelete(DeleteBehavior.Cascade);
        });
        modelBuilder.Entity<PrixGrille>(e =>
        {
            e.Property(x => x.Montant).HasColumnType("decimal(10,2)");
        });

        // Categories and series below are owned by their race and are deleted with it.
        modelBuilder.Entity<CategorieCourse>()
            .HasOne(x => x.Course).WithMany(c => c.Categories)
            .HasForeignKey(x => x.CourseId).OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity<SerieCourse>()
            .HasOne(x => x.Course).WithMany(c => c.Series)
            .HasForeignKey(x => x.CourseId).OnDelete(DeleteBehavior.Cascade);

        modelBuilder.Entity<Officiel>(e =>
        {
            // Officials are deleted with their race; their committee is kept as text of at most 60
            // characters, not as a link.
            e.HasOne(x => x.Course).WithMany(c => c.Officiels)
                .HasForeignKey(x => x.CourseId).OnDelete(DeleteBehavior.Cascade);
            e.Property(x => x.NomPrenom).HasMaxLength(120);
            e.Property(x => x.ComiteRegional).HasMaxLength(60);
            e.Property(x => x.Qualification).HasMaxLength(60);
        });

        modelBuilder.Entity<Transpondeur>(e =>
        {
            // A transponder number can exist only once across all rows.
            e.HasIndex(x => x.Numero).IsUnique();
            e.Property(x => x.Numero).HasMaxLength(12);
        });

        modelBuilder.Entity<Engagement>(e =>
        {
            // A bib number is unique within one race but may repeat across races, e.g. bib 12 in
            // race 1 and bib 12 in race 2 are both allowed.
            e.HasIndex(x => new { x.CourseId, x.Dossard }).IsUnique();
            // This index is not unique, so two entries of one race may share a transponder number.
            e.HasIndex(x => new { x.CourseId, x.NumeroTranspondeur });
            e.HasOne(x => x.Course).WithMany(c => c.Engagements)
                .HasForeignKey(x => x.CourseId).OnDelete(DeleteBehavior.Cascade);
            // Restrict blocks deleting a licensee who still has entries; the entries must be
            // removed first.
            e.HasOne(x => x.Licencie).WithMany(l => l.Engagements)
                .HasForeignKey(x => x.LicencieId).OnDelete(DeleteBehavior.Restrict);
        });

        modelBuilder.Entity<Passage>(e =>
        {
            // Supports reading a race's passages ordered by reception time.
            e.HasIndex(x => new { x.CourseId, x.HorodatageReception });
            // Réception idempotente : (course, transpondeur, temps de passage) unique.
            e.HasIndex(x => new { x.CourseId, x.NumeroTranspondeur, x.TempsPassage }).IsUnique();
            // Twelve characters, the same limit as Transpondeur.Numero.
            e.Property(x => x.NumeroTranspondeur).HasMaxLength(12);
            e.HasOne(x => x.Course).WithMany(c => c.Passages)
                .HasForeignKey(x => x.CourseId).OnDelete(DeleteBehavior.Cascade);
            // Deleting an entry keeps its passages with EngagementId set to null, so they stay
            // attached to the race only.
            e.HasOne(x => x.Engagement).WithMany(en => en.Passages)
                .HasForeignKey(x => x.EngagementId).OnDelete(DeleteBehavior.SetNull);
        });

        modelBuilder.Entity<FaitDeCourse>(e =>
        {
            // Race facts get an index on CourseId for per-race lookups; no relationship or delete
            // rule is declared here.
            e.HasIndex(x => x.CourseId);
        });

        // Résultats : une ligne par engagement et par course.
        modelBuilder.Entity<ResultatEtape>(e =>
        {
            e.HasIndex(x => new { x.CourseId, x.EngagementId }).IsUnique();
            // WithMany() gives Course no collection of results; deleting the race deletes its
            // results.
            e.HasOne<Course>(x => x.Course).WithMany()
                .HasForeignKey(x => x.CourseId).OnDelete(DeleteBehavior.Cascade);
            // One-to-one: the foreign key sits on ResultatEtape, and deleting an entry deletes its
            // result row as well.
            e.HasOne(x => x.Engagement).WithOne(en => en.Resultat)
                .HasForeignKey<ResultatEtape>(x => x.EngagementId).OnDelete(DeleteBehavior.Cascade);
        });
    }
}
