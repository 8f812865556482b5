/*
 * Declares the whole EF Core model of DrareToDbContext as a ModelSnapshot. For each entity it
 * gives the columns, SQLite storage types, keys, indexes, seed rows and relationships. EF Core's
 * migration tooling compares the current model with what BuildModel returns to work out the next
 * migration, and it rewrites this file whenever a migration is added or removed. The method runs
 * in three passes over the same entity names. The first pass declares scalar properties, keys,
 * indexes and tables. The second adds relationships with their foreign keys and delete behaviours.
 * The third declares the principal-side navigations. Entities are named by string, so the snapshot
 * builds without loading the domain classes.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using DrareTo.Infrastructure.Persistence;

#nullable disable

namespace DrareTo.Infrastructure.Persistence.Migrations
{
    [DbContext(typeof(DrareToDbContext))]
    partial class DrareToDbContextModelSnapshot : ModelSnapshot
    {
        /// <inheritdoc />
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Model-level annotation recording the EF Core product version that last wrote this
            // snapshot; it creates no table or column.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.9");

            // AdresseMail maps to AdressesMail with a database-generated key; Mail and Nom are NOT
            // NULL, and Type may be null.
            modelBuilder.Entity("DrareTo.Domain.Entities.AdresseMail", b =>
                {
                    // ValueGeneratedOnAdd lets the database assign the integer key on insert, and
                    // EF reads the assigned value back after SaveChanges, so callers leave Id at 0
                    // for new rows.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // The limit of 300 is model metadata on a TEXT column; SQLite does not enforce
                    // text lengths, so a longer string is not rejected by the database itself.
                    b.Property<string>("Mail")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("TEXT");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(250)
                        .HasColumnType("TEXT");

                    // There is no IsRequired here, so Type becomes a nullable column, unlike Mail
                    // and Nom.
                    b.Property<string>("Type")
                        .HasMaxLength(60)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("AdressesMail");
                });

            // CategorieCourse rows hang off a Course through CourseId, which the relationship pass
            // below makes required with cascade delete.
            modelBuilder.Entity("DrareTo.Domain.Entities.CategorieCourse", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("CourseId")
                        .HasColumnType("INTEGER");

                    // DecalageSecondes is a non-nullable int, so every row stores a value; an
                    // entity that never sets it is saved with 0.
                    b.Property<int>("DecalageSecondes")
                        .HasColumnType("INTEGER");

                    // DistanceKm and NombreDeTours are nullable here, while the Course columns of
                    // the same names are not, so a category may leave them unset.
                    b.Property<double?>("DistanceKm")
                        .HasColumnType("REAL");

                    b.Property<string>("Libelle")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int?>("NombreDeTours")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // This index on the foreign-key column serves both loading the categories of
                    // one course and finding the rows to remove when that course is deleted.
                    b.HasIndex("CourseId");

                    b.ToTable("CategoriesCourse");
                });

            // CategoriePossible uses explicit, accented table and column names. Its Id has no
            // ValueGeneratedOnAdd, so EF never generates the key and every insert must supply its
            // own Id.
            modelBuilder.Entity("DrareTo.Domain.Entities.CategoriePossible", b =>
                {
                    // HasColumnName separates the property name from the stored column: a query on
                    // Id reads the IDCatégorie_possible column.
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IDCatégorie_possible");

                    b.Property<string>("Abrev1")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT")
                        .HasColumnName("abrev_1_catégorie");

                    b.Property<string>("Abrev2")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT")
                        .HasColumnName("abrev_2_catégorie");

                    // SQLite has no boolean type, so bool properties such as this one are kept in
                    // INTEGER columns as 0 or 1.
                    b.Property<bool>("EstActif")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EstActif");

                    b.Property<bool>("EstLocal")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EstLocal");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT")
                        .HasColumnName("nom_catégorie_possible");

                    b.Property<int?>("Ordre")
                        .HasColumnType("INTEGER")
                        .HasColumnName("ordre_catégorie_possible");

                    // Pays is capped at 3 characters in the model only; as with every HasMaxLength
                    // in this snapshot, SQLite stores longer text without complaint.
                    b.Property<string>("Pays")
                        .HasMaxLength(3)
                        .HasColumnType("TEXT")
                        .HasColumnName("PaysCaté");

                    b.HasKey("Id");

                    // The second argument is the schema; null keeps the table in the default
                    // schema.
                    b.ToTable("Catégorie_possible", (string)null);
                });

            // Club gets a generated key and an optional link to ComitesRegionaux through
            // ComiteRegionalId, which is configured in the relationship pass.
            modelBuilder.Entity("DrareTo.Domain.Entities.Club", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // CodeFFC has neither a length limit nor IsRequired, so any text or null is
                    // accepted.
                    b.Property<string>("CodeFFC")
                        .HasColumnType("TEXT");

                    b.Property<int?>("ComiteRegionalId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // This indexes the optional foreign key, which is used when checking the
                    // Restrict rule before deleting a comité and when listing the clubs of a
                    // comité.
                    b.HasIndex("ComiteRegionalId");

                    b.ToTable("Clubs");
                });

            // ClubOrganisateur is stored in Club_organisateurs with a caller-supplied key, like
            // CategoriePossible, and its own column names.
            modelBuilder.Entity("DrareTo.Domain.Entities.ClubOrganisateur", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IDClub_organisateurs");

                    // CodeComite is indexed below, but no relationship is configured for it. The
                    // database therefore has no foreign key here and accepts any integer or null.
                    b.Property<int?>("CodeComite")
                        .HasColumnType("INTEGER")
                        .HasColumnName("comité_régional_lié");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(150)
                        .HasColumnType("TEXT")
                        .HasColumnName("nom_du_club");

                    b.Property<string>("Pays")
                        .HasMaxLength(3)
                        .HasColumnType("TEXT")
                        .HasColumnName("paysClub");

                    b.HasKey("Id");

                    b.HasIndex("CodeComite");

                    b.ToTable("Club_organisateurs", (string)null);
                });

            // ComiteRegional keeps a required Code of at most 10 characters and a required Nom of
            // at most 60.
            modelBuilder.Entity("DrareTo.Domain.Entities.ComiteRegional", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Code is stored as TEXT, so comparisons and ordering are lexical: text "100"
                    // sorts before "41", and matching against an integer needs an explicit
                    // conversion.
                    b.Property<string>("Code")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("TEXT");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(60)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("ComitesRegionaux");

                    // There are 20 seed rows with fixed Ids 1 to 20. HasData rows belong to the
                    // model, so changing, adding or removing one makes the next migration emit the
                    // matching insert, update or delete. Each seeded Id must be given explicitly
                    // and stay unique.
                    b.HasData(
                        new
                        {
                            Id = 1,
                            Code = "41",
                            Nom = "Auvergne - Rhône-Alpes"
                        },
                        new
                        {
                            Id = 2,
                            Code = "42",
                            Nom = "Bourgogne - Franche-Comté"
                        },
                        new
                        {
                            Id = 3,
                            Code = "43",
                            Nom = "Bretagne"
                        },
                        new
                        {
                            Id = 4,
                            Code = "44",
                            Nom = "Centre Val de Loire"
                        },
                        new
                        {
                            Id = 5,
                            Code = "45",
                            Nom = "Corse"
                        },
                        new
                        {
                            Id = 6,
                            Code = "46",
                            Nom = "Grand Est"
                        },
                        new
                        {
                            Id = 7,
                            Code = "47",
                            Nom = "Haut de France"
                        },
                        new
                        {
                            Id = 8,
                            Code = "48",
                            Nom = "Ile de France"
                        },
                        new
                        {
                            Id = 9,
                            Code = "49",
                            Nom = "Normandie"
                        },
                        new
                        {
                            Id = 10,
                            Code = "50",
                            Nom = "Nouvelle Aquitaine"
                        },
                        new
                        {
                            Id = 11,
                            Code = "51",
                            Nom = "Occitanie"
                        },
                        new
                        {
                            Id = 12,
                            Code = "52",
                            Nom = "Pays de la Loire"
                        },
                        new
                        {
                            Id = 13,
                            Code = "53",
                            Nom = "Provence-Alpes-Côte d'Azur"
                        },
                        new
                        {
                            Id = 14,
                            Code = "60",
                            Nom = "Guadeloupe"
                        },
                        new
                        {
                            Id = 15,
                            Code = "61",
                            Nom = "Guyane"
                        },
                        new
                        {
                            Id = 16,
                            Code = "62",
                            Nom = "La Réunion"
                        },
                        new
                        {
                            Id = 17,
                            Code = "63",
                            Nom = "Martinique"
                        },
                        new
                        {
                            Id = 18,
                            Code = "64",
                            Nom = "Mayotte"
                        },
                        new
                        {
                            Id = 19,
                            Code = "65",
                            Nom = "Nouvelle Calédonie"
                        },
                        new
                        {
                            Id = 20,
                            Code = "66",
                            Nom = "Polynésie"
                        });
                });

            // Course is the principal for CategorieCourse, SerieCourse, Engagement, Officiel,
            // Passage and ResultatEtape, and the relationship pass makes all of these
            // cascade-delete with it.
            modelBuilder.Entity("DrareTo.Domain.Entities.Course", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // The ClassementEquipe flags and ClassementEquipeNbCoureurs are independent
                    // non-null columns, and no constraint in the model ties them together.
                    b.Property<bool>("ClassementEquipe")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ClassementEquipeNbCoureurs")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("ClassementEquipeParPoints")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("ClassementEquipeParTemps")
                        .HasColumnType("INTEGER");

                    // This nullable foreign key targets the Clubs table of the Club entity, not
                    // Club_organisateurs, and it is Restrict on delete as configured below.
                    b.Property<int?>("ClubOrganisateurId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("CodeEpreuve")
                        .HasColumnType("TEXT");

                    b.Property<string>("Communique")
                        .HasColumnType("TEXT");

                    // DateOnly is written as TEXT by the SQLite provider; because the property is
                    // non-nullable, every course stores a date.
                    b.Property<DateOnly>("Date")
                        .HasColumnType("TEXT");

                    // DelaiPourcentage is a plain non-null integer; the model places no range
                    // check on it.
                    b.Property<int>("DelaiPourcentage")
                        .HasColumnType("INTEGER");

                    // DistanceKm and DistanceTourKm are non-null doubles in REAL columns, so an
                    // unset value is saved as 0.
                    b.Property<double>("DistanceKm")
                        .HasColumnType("REAL");

                    b.Property<double>("DistanceTourKm")
                        .HasColumnType("REAL");

                    // EnteteImage holds raw bytes in a BLOB column and is null when no image is
                    // stored.
                    b.Property<byte[]>("EnteteImage")
                        .HasColumnType("BLOB");

                    b.Property<string>("FaitsDeCourse")
                        .HasColumnType("TEXT");

                    // GrilleDePrixId is a bare nullable integer with no index and no relationship,
                    // so the database links it to neither GrillesDePrix nor Grille_de_prix.
                    b.Property<int?>("GrilleDePrixId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Lieu")
                        .HasColumnType("TEXT");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("TEXT");

                    b.Property<int>("NombreDeTours")
                        .HasColumnType("INTEGER");

                    // Type is kept as an INTEGER; the schema does not restrict which values may
                    // appear.
                    b.Property<int>("Type")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("ClubOrganisateurId");

                    b.ToTable("Courses");
                });

            // Engagement joins one Licencie to one Course; the indexes below govern which Dossard
            // and transponder values may repeat.
            modelBuilder.Entity("DrareTo.Domain.Entities.Engagement", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Categorie")
                        .HasColumnType("TEXT");

                    b.Property<int>("CourseId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Dossard")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Internet")
                        .HasColumnType("INTEGER");

                    b.Property<int>("LicencieId")
                        .HasColumnType("INTEGER");

                    // Montant is a nullable decimal stored as TEXT, which is how the SQLite
                    // provider keeps decimal values unless a column type says otherwise.
                    b.Property<decimal?>("Montant")
                        .HasColumnType("TEXT");

                    // On Engagement this number is unbounded optional text, while Passage and
                    // Transpondeur cap theirs at 12 characters.
                    b.Property<string>("NumeroTranspondeur")
                        .HasColumnType("TEXT");

                    b.Property<bool>("Paye")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Serie")
                        .HasColumnType("TEXT");

                    // Statut is stored as an INTEGER and is non-null, so an unset value is saved
                    // as 0.
                    b.Property<int>("Statut")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // This index on the required LicencieId supports finding a licencié's
                    // engagements and checking references before that licencié is deleted.
                    b.HasIndex("LicencieId");

                    // Dossard is unique per course. Course 5 can hold only one engagement with
                    // Dossard 12, and a second insert of (5, 12) fails with a constraint error,
                    // while course 6 may still use 12.
                    b.HasIndex("CourseId", "Dossard")
                        .IsUnique();

                    // This index is not unique: several engagements of one course may carry the
                    // same transponder number, or none. It only speeds lookups by course and
                    // transponder.
                    b.HasIndex("CourseId", "NumeroTranspondeur");

                    b.ToTable("Engagements");
                });

            // GrilleCxLigne stores CourseId and EngagementId as plain integers with no index and
            // no relationship, so its rows stay in place when the referenced course or engagement
            // is deleted.
            modelBuilder.Entity("DrareTo.Domain.Entities.GrilleCxLigne", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Club")
                        .HasColumnType("TEXT");

                    b.Property<int>("CourseId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Dossard")
                        .HasColumnType("INTEGER");

                    b.Property<int>("EngagementId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Ligne")
                        .HasColumnType("INTEGER");

                    // NomPrenom and Ranking are required text with no length cap; Club and UciId
                    // may be null.
                    b.Property<string>("NomPrenom")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("OrdreClassement")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Ranking")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // TypeGrille, Ligne and OrdreClassement are non-null integers, and no
                    // uniqueness is declared across them.
                    b.Property<int>("TypeGrille")
                        .HasColumnType("INTEGER");

                    b.Property<string>("UciId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("GrillesCx");
                });

            // GrilleDePrix owns PrixGrille rows through its Prix collection, and deleting a grid
            // cascades to those prizes.
            modelBuilder.Entity("DrareTo.Domain.Entities.GrilleDePrix", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(60)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("GrillesDePrix");
                });

            // GrilleDePrixFfc has a caller-supplied key and named columns. Its Nom is optional,
            // unlike the other Nom columns in this model.
            modelBuilder.Entity("DrareTo.Domain.Entities.GrilleDePrixFfc", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IDGrille_de_prix");

                    // Giving a column name equal to the property name pins the name in the model;
                    // the stored column is EstLocal.
                    b.Property<bool>("EstLocal")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EstLocal");

                    b.Property<string>("Nom")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT")
                        .HasColumnName("Nom_de_la_grille");

                    b.Property<int?>("NombrePrix")
                        .HasColumnType("INTEGER")
                        .HasColumnName("nombre_de_prix");

                    b.Property<int?>("OrdreClassement")
                        .HasColumnType("INTEGER")
                        .HasColumnName("ordre_classement");

                    b.Property<string>("Pays")
                        .HasMaxLength(3)
                        .HasColumnType("TEXT")
                        .HasColumnName("PaysGrillePrix");

                    b.HasKey("Id");

                    b.ToTable("Grille_de_prix", (string)null);
                });

            // Licencie gets a generated key. NumeroLicence, Nom and Prenom are required, and
            // ClubId optionally points to Clubs.
            modelBuilder.Entity("DrareTo.Domain.Entities.Licencie", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Categorie")
                        .HasColumnType("TEXT");

                    b.Property<int?>("ClubId")
                        .HasColumnType("INTEGER");

                    // DateNaissance is a nullable DateOnly stored as TEXT, so a licencié may have
                    // no birth date.
                    b.Property<DateOnly?>("DateNaissance")
                        .HasColumnType("TEXT");

                    b.Property<string>("Nationalite")
                        .HasColumnType("TEXT");

                    b.Property<string>("Nip")
                        .HasColumnType("TEXT");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(80)
                        .HasColumnType("TEXT");

                    // NumeroLicence is required and capped at 20 in the model. Together with the
                    // unique index below, importing a second licencié with an existing number
                    // fails on insert.
                    b.Property<string>("NumeroLicence")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<string>("Prenom")
                        .IsRequired()
                        .HasMaxLength(80)
                        .HasColumnType("TEXT");

                    b.Property<string>("Sexe")
                        .HasColumnType("TEXT");

                    b.Property<string>("UciId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("ClubId");

                    // This unique index applies across the whole table, not per club, so a number
                    // can appear only once in all of Licencies.
                    b.HasIndex("NumeroLicence")
                        .IsUnique();

                    b.ToTable("Licencies");
                });

            // Officiel rows belong to a course and are removed with it, following the cascade
            // configured in the relationship pass.
            modelBuilder.Entity("DrareTo.Domain.Entities.Officiel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("ComiteRegional")
                        .HasMaxLength(60)
                        .HasColumnType("TEXT");

                    b.Property<int>("CourseId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("NomPrenom")
                        .HasMaxLength(120)
                        .HasColumnType("TEXT");

                    b.Property<string>("Qualification")
                        .HasMaxLength(60)
                        .HasColumnType("TEXT");

                    // Role is a non-null INTEGER, and the model does not restrict its values.
                    b.Property<int>("Role")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("CourseId");

                    b.ToTable("Officiels");
                });

            // Parametres keeps decoder connection values and print options in ordinary columns;
            // nothing in the model limits the table to a single row.
            modelBuilder.Entity("DrareTo.Domain.Entities.Parametres", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int?>("ComiteRegionalCode")
                        .HasColumnType("INTEGER");

                    // DecoderHost and DecoderMode are NOT NULL, so saving a row with either one
                    // null is rejected.
                    b.Property<string>("DecoderHost")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DecoderMode")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("DecoderPort")
                        .HasColumnType("INTEGER");

                    // HauteurEmargementMm is a non-null REAL, so an unset value is stored as 0.
                    b.Property<double>("HauteurEmargementMm")
                        .HasColumnType("REAL");

                    b.Property<bool>("LogsActives")
                        .HasColumnType("INTEGER");

                    b.Property<string>("PiedDePage")
                        .HasColumnType("TEXT");

                    b.Property<bool>("VoirLogoFfc")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("VoirLogoUci")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.ToTable("Parametres");
                });

            // Passage rows record transponder readings for a course. EngagementId is nullable, so
            // a reading can be stored without being tied to any engagement.
            modelBuilder.Entity("DrareTo.Domain.Entities.Passage", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("Boucle")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CourseId")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("EngagementId")
                        .HasColumnType("INTEGER");

                    // HorodatageReception is a non-null DateTime that the SQLite provider stores
                    // as TEXT.
                    b.Property<DateTime>("HorodatageReception")
                        .HasColumnType("TEXT");

                    b.Property<bool>("Manuel")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("NiveauBatterie")
                        .HasColumnType("INTEGER");

                    b.Property<int>("NumeroTour")
                        .HasColumnType("INTEGER");

                    // The transponder number is required and capped at 12 characters, the same cap
                    // as Transpondeur.Numero.
                    b.Property<string>("NumeroTranspondeur")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("TEXT");

                    b.Property<int?>("PuissanceReception")
                        .HasColumnType("INTEGER");

                    // TempsPassage is a non-null TimeSpan stored as TEXT; together with course and
                    // transponder it forms the unique key below.
                    b.Property<TimeSpan>("TempsPassage")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("EngagementId");

                    // This composite index serves queries that filter passages by course and then
                    // range or sort by reception timestamp.
                    b.HasIndex("CourseId", "HorodatageReception");

                    // A second reading with the same course, transponder number and passage time
                    // is rejected. Inserting (3, "A1", 00:12:05) twice fails, but (3, "A1",
                    // 00:12:06) is accepted.
                    b.HasIndex("CourseId", "NumeroTranspondeur", "TempsPassage")
                        .IsUnique();

                    b.ToTable("Passages");
                });

            // PrixFederation has a caller-supplied key. GrilleId is indexed, but no relationship
            // is configured, so no foreign key to Grille_de_prix exists.
            modelBuilder.Entity("DrareTo.Domain.Entities.PrixFederation", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IDPrix_fédération");

                    b.Property<bool>("EstLocal")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EstLocal");

                    b.Property<int?>("GrilleId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("Grille_de_prix");

                    b.Property<int?>("Place")
                        .HasColumnType("INTEGER")
                        .HasColumnName("place");

                    // Under SQLite's type-name rules, a declared type of decimal(10,2) gives the
                    // column NUMERIC affinity, and SQLite ignores the (10,2) precision.
                    b.Property<decimal?>("Prix")
                        .HasColumnType("decimal(10,2)")
                        .HasColumnName("prix");

                    b.HasKey("Id");

                    b.HasIndex("GrilleId");

                    b.ToTable("Prix_fédération", (string)null);
                });

            // PrixGrille stores a Place and a Montant for one GrilleDePrix. Nothing makes Place
            // unique within a grid, so two rows may share a place.
            modelBuilder.Entity("DrareTo.Domain.Entities.PrixGrille", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("GrilleDePrixId")
                        .HasColumnType("INTEGER");

                    // Montant is a non-null decimal with the declared type decimal(10,2).
                    b.Property<decimal>("Montant")
                        .HasColumnType("decimal(10,2)");

                    b.Property<int>("Place")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("GrilleDePrixId");

                    b.ToTable("PrixGrille");
                });

            // ResultatEtape holds a single result per engagement and is also tied to its course;
            // both links are required and cascade-delete.
            modelBuilder.Entity("DrareTo.Domain.Entities.ResultatEtape", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("CourseId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("EngagementId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("NombreDeTours")
                        .HasColumnType("INTEGER");

                    // Penalite and Temps are nullable TimeSpans stored as TEXT, and null means no
                    // value was recorded.
                    b.Property<TimeSpan?>("Penalite")
                        .HasColumnType("TEXT");

                    b.Property<int?>("RangScratch")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Statut")
                        .HasColumnType("INTEGER");

                    b.Property<TimeSpan?>("Temps")
                        .HasColumnType("TEXT");

                    // ToursDeRetard is a non-null integer. Rows that existed before this column
                    // were filled with 0 by the default in the ResultatToursDeRetard migration.
                    b.Property<int>("ToursDeRetard")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // A unique index on EngagementId alone allows each engagement at most one
                    // result, which is what the one-to-one Resultat navigation relies on.
                    b.HasIndex("EngagementId")
                        .IsUnique();

                    // This pair is also unique; because EngagementId is already unique on its own,
                    // no two rows can ever share a pair anyway.
                    b.HasIndex("CourseId", "EngagementId")
                        .IsUnique();

                    b.ToTable("ResultatsEtapes");
                });

            // SerieCourse has the same columns as CategorieCourse, is stored in SeriesCourse, and
            // is cascade-deleted with its course.
            modelBuilder.Entity("DrareTo.Domain.Entities.SerieCourse", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("CourseId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("DecalageSecondes")
                        .HasColumnType("INTEGER");

                    b.Property<double?>("DistanceKm")
                        .HasColumnType("REAL");

                    b.Property<string>("Libelle")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int?>("NombreDeTours")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("CourseId");

                    b.ToTable("SeriesCourse");
                });

            // SeriePossible has a caller-supplied key and accented column names, following the
            // same pattern as CategoriePossible.
            modelBuilder.Entity("DrareTo.Domain.Entities.SeriePossible", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IDSérie_possible");

                    b.Property<string>("Abrev1")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT")
                        .HasColumnName("Abrev_1_série");

                    b.Property<string>("Abrev2")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT")
                        .HasColumnName("Abrev_2_série");

                    b.Property<bool>("EstActif")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EstActif");

                    b.Property<bool>("EstLocal")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EstLocal");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT")
                        .HasColumnName("nom_série_possible");

                    b.Property<int?>("Ordre")
                        .HasColumnType("INTEGER")
                        .HasColumnName("ordre_série_possible");

                    b.Property<string>("Pays")
                        .HasMaxLength(3)
                        .HasColumnType("TEXT")
                        .HasColumnName("PaysSerie");

                    b.HasKey("Id");

                    b.ToTable("Série_possible", (string)null);
                });

            // Transpondeur gets a generated key; its Numero is required, capped at 12 and unique.
            modelBuilder.Entity("DrareTo.Domain.Entities.Transpondeur", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Disponible")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Numero")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("TEXT");

                    // NumeroRapide is nullable and unindexed, so several transponders may share a
                    // value or have none.
                    b.Property<int?>("NumeroRapide")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // Adding a second transponder with an existing Numero fails on insert with a
                    // unique-constraint error.
                    b.HasIndex("Numero")
                        .IsUnique();

                    b.ToTable("Transpondeurs");
                });

            // The relationship pass starts here. Each block reopens an entity by name and adds its
            // principal, foreign key and delete behaviour on top of the scalar definitions above.
            modelBuilder.Entity("DrareTo.Domain.Entities.CategorieCourse", b =>
                {
                    // The foreign key is required and cascades: CourseId must match an existing
                    // course, and deleting that course deletes its categories.
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany("Categories")
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Course");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Club", b =>
                {
                    // The foreign key is optional with Restrict, so a club may have a null
                    // ComiteRegionalId, but a comité that clubs still reference cannot be deleted.
                    b.HasOne("DrareTo.Domain.Entities.ComiteRegional", "ComiteRegional")
                        .WithMany("Clubs")
                        .HasForeignKey("ComiteRegionalId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("ComiteRegional");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Course", b =>
                {
                    // WithMany() with no name means Club has no collection of its courses.
                    // Restrict blocks deleting a club that a course still names as organiser.
                    b.HasOne("DrareTo.Domain.Entities.Club", "ClubOrganisateur")
                        .WithMany()
                        .HasForeignKey("ClubOrganisateurId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("ClubOrganisateur");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Engagement", b =>
                {
                    // Deleting a course cascades to its engagements, and through the Engagement
                    // relationship below, to their results.
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany("Engagements")
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // LicencieId is required with NoAction, so deleting a licencié does not touch
                    // its engagements. The delete succeeds only once no engagement refers to that
                    // licencié.
                    b.HasOne("DrareTo.Domain.Entities.Licencie", "Licencie")
                        .WithMany("Engagements")
                        .HasForeignKey("LicencieId")
                        .OnDelete(DeleteBehavior.NoAction)
                        .IsRequired();

                    b.Navigation("Course");

                    b.Navigation("Licencie");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Licencie", b =>
                {
                    b.HasOne("DrareTo.Domain.Entities.Club", "Club")
                        .WithMany()
                        .HasForeignKey("ClubId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("Club");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Officiel", b =>
                {
                    // Officials are deleted along with their course.
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany("Officiels")
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Course");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Passage", b =>
                {
                    // Passages are deleted along with their course, whether or not they are tied
                    // to an engagement.
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany("Passages")
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // This optional foreign key uses Restrict, so an engagement that passages
                    // still point to is not deleted; passages without an engagement keep a null
                    // EngagementId.
                    b.HasOne("DrareTo.Domain.Entities.Engagement", "Engagement")
                        .WithMany("Passages")
                        .HasForeignKey("EngagementId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("Course");

                    b.Navigation("Engagement");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.PrixGrille", b =>
                {
                    // The required foreign key cascades, so removing a grid removes all of its
                    // PrixGrille rows.
                    b.HasOne("DrareTo.Domain.Entities.GrilleDePrix", "GrilleDePrix")
                        .WithMany("Prix")
                        .HasForeignKey("GrilleDePrixId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("GrilleDePrix");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.ResultatEtape", b =>
                {
                    // The course side has no navigation, because WithMany() is given no name, but
                    // deleting the course still removes its results.
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany()
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // For a one-to-one relationship, HasForeignKey must name the dependent type,
                    // because WithOne alone does not say which side holds the key. Here
                    // ResultatEtape carries EngagementId, and deleting the engagement deletes its
                    // result.
                    b.HasOne("DrareTo.Domain.Entities.Engagement", "Engagement")
                        .WithOne("Resultat")
                        .HasForeignKey("DrareTo.Domain.Entities.ResultatEtape", "EngagementId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Course");

                    b.Navigation("Engagement");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.SerieCourse", b =>
                {
                    // SerieCourse rows are deleted along with their course, just as
                    // CategorieCourse rows are.
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany("Series")
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Course");
                });

            // The principal-side navigation pass starts here. These blocks declare the navigations
            // that the WithMany and WithOne calls above referred to by name, such as Clubs on
            // ComiteRegional.
            modelBuilder.Entity("DrareTo.Domain.Entities.ComiteRegional", b =>
                {
                    b.Navigation("Clubs");
                });

            // Course exposes five collections, each matching a WithMany name above. ResultatEtape
            // has no collection here because its relationship uses an unnamed WithMany().
            modelBuilder.Entity("DrareTo.Domain.Entities.Course", b =>
                {
                    b.Navigation("Categories");

                    b.Navigation("Engagements");

                    b.Navigation("Officiels");

                    b.Navigation("Passages");

                    b.Navigation("Series");
                });

            // Resultat is a single reference from the one-to-one relationship above, and Passages
            // is a collection.
            modelBuilder.Entity("DrareTo.Domain.Entities.Engagement", b =>
                {
                    b.Navigation("Passages");

                    b.Navigation("Resultat");
                });

            // Prix is the collection named in the PrixGrille relationship.
            modelBuilder.Entity("DrareTo.Domain.Entities.GrilleDePrix", b =>
                {
                    b.Navigation("Prix");
                });

            // Engagements is the collection behind the NoAction relationship from Engagement.
            modelBuilder.Entity("DrareTo.Domain.Entities.Licencie", b =>
                {
                    b.Navigation("Engagements");
                });
#pragma warning restore 612, 618
        }
    }
}
