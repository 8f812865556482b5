/*
 * Describes to EF Core the whole database model of DrareToDbContext: every entity with its SQLite
 * column types, keys, indexes, table names, relationships and seed rows, as the schema stands
 * after the migrations beside it. When a new migration is added, EF Core compares this model with
 * the one built from the current entity configuration and writes the differences as migration
 * steps. BuildModel works in three passes: properties, keys, indexes and tables for each entity,
 * then foreign keys with their delete rules, then navigations seen from the principal side.
 * Entities are named by strings rather than CLR types, so the model stands apart from the domain
 * classes.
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
        /// <summary>
        /// The pass order matters. A relationship can only refer to an entity and a foreign-key
        /// property already declared above. The closing Navigation calls name collections that the
        /// relationship pass has already paired with WithMany or WithOne. Editing this method by
        /// hand changes what the next migration assumes already exists in the database.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Records which EF Core release built this model; the tools read it back when they
            // compare models.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.9");

            // Holds category rows per course. CourseId is indexed because it is the foreign key of
            // the cascading relationship to Course declared in the second pass.
            modelBuilder.Entity("DrareTo.Domain.Entities.CategorieCourse", b =>
                {
                    // An INTEGER key marked ValueGeneratedOnAdd is filled in by the database on
                    // insert. New rows are added with Id left at 0 and receive their key when
                    // saved. Every entity in this model uses the same pattern for Id.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("CourseId")
                        .HasColumnType("INTEGER");

                    // A plain integer count of seconds. Because it is non-nullable, a row that
                    // never sets it stores 0.
                    b.Property<int>("DecalageSecondes")
                        .HasColumnType("INTEGER");

                    // DistanceKm and NombreDeTours are nullable here, unlike the non-null
                    // DistanceKm and NombreDeTours on Course, so a category row may leave them
                    // empty.
                    b.Property<double?>("DistanceKm")
                        .HasColumnType("REAL");

                    // IsRequired makes Libelle NOT NULL. With no HasMaxLength, the TEXT column has
                    // no length bound in the model.
                    b.Property<string>("Libelle")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int?>("NombreDeTours")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("CourseId");

                    b.ToTable("CategoriesCourse");
                });

            // Every property of this entity carries HasColumnName, so raw SQL must use the
            // accented column names, such as nom_catégorie_possible, not the property names.
            modelBuilder.Entity("DrareTo.Domain.Entities.CategoriePossible", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasColumnName("IDCatégorie_possible");

                    // HasMaxLength(50) is recorded in the model, but SQLite does not enforce
                    // lengths on TEXT columns. A longer string is stored unless it is rejected
                    // before saving; the same holds for every maximum length in this model.
                    b.Property<string>("Abrev1")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT")
                        .HasColumnName("abrev_1_catégorie");

                    b.Property<string>("Abrev2")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT")
                        .HasColumnName("abrev_2_catégorie");

                    // SQLite has no boolean type, so bool properties are stored as INTEGER holding
                    // 0 or 1, as on every bool column in this model.
                    b.Property<bool>("EstActif")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EstActif");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT")
                        .HasColumnName("nom_catégorie_possible");

                    // Nullable ordering value. In an ascending ORDER BY, SQLite places NULL values
                    // before all numbers.
                    b.Property<int?>("Ordre")
                        .HasColumnType("INTEGER")
                        .HasColumnName("ordre_catégorie_possible");

                    b.Property<string>("Pays")
                        .HasMaxLength(3)
                        .HasColumnType("TEXT")
                        .HasColumnName("PaysCaté");

                    b.HasKey("Id");

                    // The null second argument is the schema. SQLite has no schemas, so the table
                    // is addressed by its name alone.
                    b.ToTable("Catégorie_possible", (string)null);
                });

            // ComiteRegionalId is an optional link to ComitesRegionaux, indexed for the Restrict
            // relationship declared later. CodeFFC is free text with no length bound and no
            // uniqueness.
            modelBuilder.Entity("DrareTo.Domain.Entities.Club", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("CodeFFC")
                        .HasColumnType("TEXT");

                    b.Property<int?>("ComiteRegionalId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("ComiteRegionalId");

                    b.ToTable("Clubs");
                });

            // Maps to the Club_organisateurs table. CodeComite (column comité_régional_lié) is
            // indexed, but no relationship in this model uses it, so the database does not check
            // its value against any other table.
            modelBuilder.Entity("DrareTo.Domain.Entities.ClubOrganisateur", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasColumnName("IDClub_organisateurs");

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

            // Code is text of at most 10 characters. Clubs point to a committee through its Id,
            // not its Code.
            modelBuilder.Entity("DrareTo.Domain.Entities.ComiteRegional", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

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

                    // Seeds twenty rows with fixed Ids 1 to 20. Because the keys are part of the
                    // seed, editing, adding or removing an entry makes the next migration emit the
                    // matching UPDATE, INSERT or DELETE. Codes are strings, so a lookup must
                    // compare with "41", not the number 41.
                    b.HasData(
                        new { Id = 1, Code = "41", Nom = "Auvergne - Rhône-Alpes" },
                        new { Id = 2, Code = "42", Nom = "Bourgogne - Franche-Comté" },
                        new { Id = 3, Code = "43", Nom = "Bretagne" },
                        new { Id = 4, Code = "44", Nom = "Centre Val de Loire" },
                        new { Id = 5, Code = "45", Nom = "Corse" },
                        new { Id = 6, Code = "46", Nom = "Grand Est" },
                        new { Id = 7, Code = "47", Nom = "Haut de France" },
                        new { Id = 8, Code = "48", Nom = "Ile de France" },
                        new { Id = 9, Code = "49", Nom = "Normandie" },
                        new { Id = 10, Code = "50", Nom = "Nouvelle Aquitaine" },
                        new { Id = 11, Code = "51", Nom = "Occitanie" },
                        new { Id = 12, Code = "52", Nom = "Pays de la Loire" },
                        new { Id = 13, Code = "53", Nom = "Provence-Alpes-Côte d'Azur" },
                        new { Id = 14, Code = "60", Nom = "Guadeloupe" },
                        new { Id = 15, Code = "61", Nom = "Guyane" },
                        new { Id = 16, Code = "62", Nom = "La Réunion" },
                        new { Id = 17, Code = "63", Nom = "Martinique" },
                        new { Id = 18, Code = "64", Nom = "Mayotte" },
                        new { Id = 19, Code = "65", Nom = "Nouvelle Calédonie" },
                        new { Id = 20, Code = "66", Nom = "Polynésie" });
                });

            // ClubOrganisateurId points to the Clubs table, not Club_organisateurs, as the
            // relationship pass shows. GrilleDePrixId points to GrillesDePrix. Both are indexed
            // for those links.
            modelBuilder.Entity("DrareTo.Domain.Entities.Course", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // The three team-ranking flags and ClassementEquipeNbCoureurs are separate
                    // columns, and the schema does nothing to make them agree with each other.
                    b.Property<bool>("ClassementEquipe")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ClassementEquipeNbCoureurs")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("ClassementEquipeParPoints")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("ClassementEquipeParTemps")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("ClubOrganisateurId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("CodeEpreuve")
                        .HasColumnType("TEXT");

                    b.Property<string>("Communique")
                        .HasColumnType("TEXT");

                    // The SQLite provider stores DateOnly as TEXT in yyyy-MM-dd form, so sorting
                    // the text sorts the dates.
                    b.Property<DateOnly>("Date")
                        .HasColumnType("TEXT");

                    b.Property<int>("DelaiPourcentage")
                        .HasColumnType("INTEGER");

                    b.Property<double>("DistanceKm")
                        .HasColumnType("REAL");

                    b.Property<double>("DistanceTourKm")
                        .HasColumnType("REAL");

                    // The image bytes are kept inline as a BLOB in each course row. Loading a
                    // whole Course entity reads the image as well, unless the query projects it
                    // away.
                    b.Property<byte[]>("EnteteImage")
                        .HasColumnType("BLOB");

                    b.Property<string>("FaitsDeCourse")
                        .HasColumnType("TEXT");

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

                    // Stored as a plain INTEGER; the schema places no limit on its values.
                    b.Property<int>("Type")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("ClubOrganisateurId");

                    b.HasIndex("GrilleDePrixId");

                    b.ToTable("Courses");
                });

            // Engagement rows link a Licencie to a Course and carry the bib number, the
            // transponder number, payment flags and a status.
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

                    // The SQLite provider stores decimal values as TEXT to keep their precision,
                    // so the database itself sees strings in this column, not numbers.
                    b.Property<decimal?>("Montant")
                        .HasColumnType("TEXT");

                    b.Property<string>("NumeroTranspondeur")
                        .HasColumnType("TEXT");

                    b.Property<bool>("Paye")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Serie")
                        .HasColumnType("TEXT");

                    b.Property<int>("Statut")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("LicencieId");

                    // Unique per course. Bib 12 may appear once in course 3 and again in course 4,
                    // but a second row with CourseId 3 and Dossard 12 fails on insert. Dossard is
                    // a non-nullable int, so two engagements of the same course both left at 0
                    // also collide.
                    b.HasIndex("CourseId", "Dossard")
                        .IsUnique();

                    // Non-unique lookup index. Two engagements of one course may share a
                    // transponder number, and rows with a null number are allowed.
                    b.HasIndex("CourseId", "NumeroTranspondeur");

                    b.ToTable("Engagements");
                });

            // A named prize grid. Its PrixGrille rows are deleted with it (cascade below), while
            // Course rows that refer to it block its deletion (Restrict).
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

            // A separate entity on the Grille_de_prix table, distinct from GrillesDePrix. Nom is
            // optional here, and no relationship links this entity to another.
            modelBuilder.Entity("DrareTo.Domain.Entities.GrilleDePrixFfc", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasColumnName("IDGrille_de_prix");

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

            modelBuilder.Entity("DrareTo.Domain.Entities.Licencie", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Categorie")
                        .HasColumnType("TEXT");

                    b.Property<int?>("ClubId")
                        .HasColumnType("INTEGER");

                    // Stored as TEXT like the other DateOnly column, and nullable.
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

                    // Inserting a second licensee with an existing NumeroLicence fails. Comparison
                    // follows SQLite's default BINARY collation, so "ab12" and "AB12" count as
                    // different numbers.
                    b.HasIndex("NumeroLicence")
                        .IsUnique();

                    b.ToTable("Licencies");
                });

            // Officials are attached to a course and deleted with it. ComiteRegional here is free
            // text of at most 60 characters, not a link to ComitesRegionaux.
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

                    // Stored as a plain INTEGER with no range check in the schema.
                    b.Property<int>("Role")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("CourseId");

                    b.ToTable("Officiels");
                });

            // A settings table with no seed data in this model, so it holds no row until one is
            // inserted. DecoderHost and DecoderMode are NOT NULL text, and DecoderPort is an
            // integer.
            modelBuilder.Entity("DrareTo.Domain.Entities.Parametres", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int?>("ComiteRegionalCode")
                        .HasColumnType("INTEGER");

                    b.Property<string>("DecoderHost")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DecoderMode")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("DecoderPort")
                        .HasColumnType("INTEGER");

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

            // Each row is one stored transponder read for a course. EngagementId is nullable, so a
            // passage can be stored without being tied to any engagement.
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

                    // DateTime is stored as TEXT. The (CourseId, HorodatageReception) index below
                    // serves per-course scans ordered by this timestamp.
                    b.Property<DateTime>("HorodatageReception")
                        .HasColumnType("TEXT");

                    b.Property<bool>("Manuel")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("NiveauBatterie")
                        .HasColumnType("INTEGER");

                    b.Property<int>("NumeroTour")
                        .HasColumnType("INTEGER");

                    // Required, with a model cap of 12 characters, the same cap as
                    // Transpondeur.Numero.
                    b.Property<string>("NumeroTranspondeur")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("TEXT");

                    b.Property<int?>("PuissanceReception")
                        .HasColumnType("INTEGER");

                    // TimeSpan is stored as TEXT, so the unique index below compares the stored
                    // text form.
                    b.Property<TimeSpan>("TempsPassage")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("EngagementId");

                    b.HasIndex("CourseId", "HorodatageReception");

                    // Rejects a repeated read. A second passage for course 5, transponder "A1",
                    // with the same TempsPassage fails on insert, while the same transponder at a
                    // different TempsPassage is accepted.
                    b.HasIndex("CourseId", "NumeroTranspondeur", "TempsPassage")
                        .IsUnique();

                    b.ToTable("Passages");
                });

            // Maps to Prix_fédération. GrilleId (column Grille_de_prix) is indexed, but no
            // relationship declares it, so nothing checks it against the Grille_de_prix table.
            modelBuilder.Entity("DrareTo.Domain.Entities.PrixFederation", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasColumnName("IDPrix_fédération");

                    b.Property<int?>("GrilleId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("Grille_de_prix");

                    b.Property<int?>("Place")
                        .HasColumnType("INTEGER")
                        .HasColumnName("place");

                    // SQLite takes decimal(10,2) only as a type name and does not enforce its
                    // precision or scale.
                    b.Property<decimal?>("Prix")
                        .HasColumnType("decimal(10,2)")
                        .HasColumnName("prix");

                    b.HasKey("Id");

                    b.HasIndex("GrilleId");

                    b.ToTable("Prix_fédération", (string)null);
                });

            // One amount per place within a GrilleDePrix. There is no unique index on
            // (GrilleDePrixId, Place), so the schema allows the same place to appear twice in a
            // grid.
            modelBuilder.Entity("DrareTo.Domain.Entities.PrixGrille", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("GrilleDePrixId")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("Montant")
                        .HasColumnType("decimal(10,2)");

                    b.Property<int>("Place")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("GrilleDePrixId");

                    b.ToTable("PrixGrille");
                });

            // Holds one result row per engagement, with optional time, penalty and scratch rank,
            // plus a status stored as INTEGER.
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

                    b.Property<TimeSpan?>("Penalite")
                        .HasColumnType("TEXT");

                    b.Property<int?>("RangScratch")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Statut")
                        .HasColumnType("INTEGER");

                    b.Property<TimeSpan?>("Temps")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // The unique index on EngagementId alone allows at most one result per
                    // engagement across all courses. It backs the one-to-one relationship declared
                    // later.
                    b.HasIndex("EngagementId")
                        .IsUnique();

                    b.HasIndex("CourseId", "EngagementId")
                        .IsUnique();

                    b.ToTable("ResultatsEtapes");
                });

            // Same column layout as CategorieCourse, on its own SeriesCourse table and with its
            // own cascade from Course.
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

            // Same layout as CategoriePossible on the Série_possible table. The column names
            // differ, for example PaysSerie instead of PaysCaté.
            modelBuilder.Entity("DrareTo.Domain.Entities.SeriePossible", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasColumnName("IDSérie_possible");

                    b.Property<string>("Abrev1")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT")
                        .HasColumnName("Abrev_1_série");

                    b.Property<string>("Abrev2")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT")
                        .HasColumnName("Abrev_2_série");

                    b.Property<bool>("EstActif")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EstActif");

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

            // Numero is required and unique. NumeroRapide is optional with no uniqueness, and
            // Disponible is a 0-or-1 flag.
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

                    b.Property<int?>("NumeroRapide")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // A second Transpondeur row with the same Numero fails on insert.
                    b.HasIndex("Numero")
                        .IsUnique();

                    b.ToTable("Transpondeurs");
                });

            // Relationship pass: each block reopens an entity declared above by the same name and
            // adds its foreign keys. Cascade here means deleting a Course deletes its
            // CategorieCourse rows.
            modelBuilder.Entity("DrareTo.Domain.Entities.CategorieCourse", b =>
                {
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany("Categories")
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Course");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Club", b =>
                {
                    // Optional link with Restrict. A committee that still has clubs pointing to it
                    // cannot be deleted until those clubs' ComiteRegionalId is changed or cleared.
                    b.HasOne("DrareTo.Domain.Entities.ComiteRegional", "ComiteRegional")
                        .WithMany("Clubs")
                        .HasForeignKey("ComiteRegionalId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("ComiteRegional");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Course", b =>
                {
                    // WithMany() without an argument gives Club no collection of courses. With
                    // Restrict, deleting a club still used as organiser is refused.
                    b.HasOne("DrareTo.Domain.Entities.Club", "ClubOrganisateur")
                        .WithMany()
                        .HasForeignKey("ClubOrganisateurId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("DrareTo.Domain.Entities.GrilleDePrix", "GrilleDePrix")
                        .WithMany()
                        .HasForeignKey("GrilleDePrixId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("ClubOrganisateur");

                    b.Navigation("GrilleDePrix");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Engagement", b =>
                {
                    // Deleting a Course also deletes its engagements.
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany("Engagements")
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // NoAction means the database takes no step on delete. Removing a licensee who
                    // still has engagements fails at the foreign-key check, so those engagements
                    // must go first.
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
                    // Optional link with Restrict. A club still referenced by licensees cannot be
                    // deleted.
                    b.HasOne("DrareTo.Domain.Entities.Club", "Club")
                        .WithMany()
                        .HasForeignKey("ClubId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("Club");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Officiel", b =>
                {
                    // Officials are deleted together with their course.
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany("Officiels")
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Course");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Passage", b =>
                {
                    // Deleting a Course deletes its passages, just as it deletes its engagements.
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany("Passages")
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Optional link with Restrict. An engagement that still has passages cannot be
                    // deleted until those passages are removed or their EngagementId is cleared.
                    b.HasOne("DrareTo.Domain.Entities.Engagement", "Engagement")
                        .WithMany("Passages")
                        .HasForeignKey("EngagementId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("Course");

                    b.Navigation("Engagement");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.PrixGrille", b =>
                {
                    // Prize rows belong to their grid and are deleted with it.
                    b.HasOne("DrareTo.Domain.Entities.GrilleDePrix", "GrilleDePrix")
                        .WithMany("Prix")
                        .HasForeignKey("GrilleDePrixId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("GrilleDePrix");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.ResultatEtape", b =>
                {
                    // Course has no collection of results, hence WithMany() with no argument.
                    // Results are still deleted with their course.
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany()
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // One-to-one: HasForeignKey names ResultatEtape because WithOne does not fix
                    // which side holds the key. Deleting an engagement deletes its result, so a
                    // course deletion reaches results both directly and through its engagements.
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
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany("Series")
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Course");
                });

            // Last pass: these blocks declare the principal-side navigations that the WithMany and
            // WithOne calls above already named.
            modelBuilder.Entity("DrareTo.Domain.Entities.ComiteRegional", b =>
                {
                    b.Navigation("Clubs");
                });

            // Course exposes five collections. Its links to results, the organising club and the
            // prize grid have no collection on Course.
            modelBuilder.Entity("DrareTo.Domain.Entities.Course", b =>
                {
                    b.Navigation("Categories");

                    b.Navigation("Engagements");

                    b.Navigation("Officiels");

                    b.Navigation("Passages");

                    b.Navigation("Series");
                });

            // Resultat is the single-valued side of the one-to-one with ResultatEtape; Passages
            // holds the passages linked to this engagement.
            modelBuilder.Entity("DrareTo.Domain.Entities.Engagement", b =>
                {
                    b.Navigation("Passages");

                    b.Navigation("Resultat");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.GrilleDePrix", b =>
                {
                    b.Navigation("Prix");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Licencie", b =>
                {
                    b.Navigation("Engagements");
                });
#pragma warning restore 612, 618
        }
    }
}
