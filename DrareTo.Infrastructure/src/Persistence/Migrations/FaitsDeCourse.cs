/*
 * Adds the FaitsDeCourse table to the SQLite database and records the full entity model that holds
 * once the table exists. Up creates the table with an autoincrement key and a non-unique index on
 * CourseId. Down drops the table, and its rows with it. BuildTargetModel restates every entity's
 * columns, keys, indexes, seed rows and relationships in three passes: first each entity's own
 * columns and indexes, then the foreign keys, then the inverse navigations. Up and Down change
 * only this one table; the rest of the target model is described here, not altered.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace DrareTo.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DrareToDbContext))]
    [Migration("20260629133259_FaitsDeCourse")]
    public partial class FaitsDeCourse : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The table gets only a primary key constraint. CourseId, EngagementId and Dossard are
            // plain integer columns with no foreign key, so deleting a course or an engagement
            // leaves these rows in place, and EngagementId and Dossard accept null. Because of the
            // Sqlite:Autoincrement annotation, SQLite never hands out the id of a deleted row
            // again. The bool columns EstCoureur and Penalite are stored as INTEGER 0 or 1.
            migrationBuilder.CreateTable(
                name: "FaitsDeCourse",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CourseId = table.Column<int>(type: "INTEGER", nullable: false),
                    Dossard = table.Column<int>(type: "INTEGER", nullable: true),
                    EngagementId = table.Column<int>(type: "INTEGER", nullable: true),
                    EstCoureur = table.Column<bool>(type: "INTEGER", nullable: false),
                    Fait = table.Column<string>(type: "TEXT", nullable: false),
                    NomPrenom = table.Column<string>(type: "TEXT", nullable: false),
                    Penalite = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The key name follows the PK_ plus table name pattern. Down has no separate
                    // step to remove it, because dropping the table removes the key too.
                    table.PrimaryKey("PK_FaitsDeCourse", x => x.Id);
                });

            // The index is not unique, so a course can have any number of rows here. The name
            // matches what the CourseId index at the end of this file resolves to, which keeps the
            // database and the target model in step.
            migrationBuilder.CreateIndex(
                name: "IX_FaitsDeCourse_CourseId",
                table: "FaitsDeCourse",
                column: "CourseId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table removes the CourseId index and deletes every stored row, with
            // nothing copied elsewhere. The text column FaitsDeCourse on Courses is unaffected,
            // because Up never touched it.
            migrationBuilder.DropTable(
                name: "FaitsDeCourse");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // This annotation records the EF Core tooling version in the model's metadata and has
            // no effect on the schema.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.9");

            // Id is generated by the database on insert. Type is the only optional column. SQLite
            // TEXT columns have no length limit, so the 300, 250 and 60 limits exist only in the
            // model and are not checked by the database.
            modelBuilder.Entity("DrareTo.Domain.Entities.AdresseMail", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Mail")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("TEXT");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(250)
                        .HasColumnType("TEXT");

                    b.Property<string>("Type")
                        .HasMaxLength(60)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("AdressesMail");
                });

            // CourseId is required and, through the relationship declared further down, cascades
            // from Courses. DistanceKm and NombreDeTours are nullable, while DecalageSecondes
            // always holds a value, 0 when the property is left at its default. SerieCourse below
            // has exactly the same shape.
            modelBuilder.Entity("DrareTo.Domain.Entities.CategorieCourse", b =>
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

                    b.ToTable("CategoriesCourse");
                });

            // Id has no ValueGeneratedOnAdd, so EF treats the key as never generated: the caller
            // must set Id before insert. An entity left at Id 0 is stored as 0, and a second one
            // also left at 0 fails the primary key. Every property maps to an explicitly named
            // column, several of them accented.
            modelBuilder.Entity("DrareTo.Domain.Entities.CategoriePossible", b =>
                {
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

                    b.Property<string>("Pays")
                        .HasMaxLength(3)
                        .HasColumnType("TEXT")
                        .HasColumnName("PaysCaté");

                    b.HasKey("Id");

                    // The null second argument means no schema, since SQLite has none. The table
                    // name contains an accent, so hand-written SQL must spell and quote it
                    // exactly.
                    b.ToTable("Catégorie_possible", (string)null);
                });

            // CodeFFC has no length limit and is optional. ComiteRegionalId is nullable and
            // becomes a SetNull foreign key further down, so removing a ComiteRegional keeps its
            // clubs and clears their link.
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

            // This entity is separate from Club, and its Id must be supplied by the caller.
            // CodeComite maps to the comité_régional_lié column and is indexed, but no
            // relationship is declared for it, so the database does not check its values. The
            // ClubOrganisateur navigation on Course targets the Clubs table, not this one.
            modelBuilder.Entity("DrareTo.Domain.Entities.ClubOrganisateur", b =>
                {
                    b.Property<int>("Id")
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

            // Code and Nom are required, with limits of 10 and 60 that SQLite does not enforce.
            // The seed rows below fix Id and Code independently, so for example Id 1 carries Code
            // "41", not "1".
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

                    // The twenty HasData rows use fixed Ids from 1 to 20, and migrations insert,
                    // update or delete rows so they match this list. Any edit here therefore needs
                    // a new migration. Code is TEXT, so sorting by Code is a string sort. This
                    // gives numeric order only because every code has two digits: "53" sorts
                    // before "60", which is correct, but a three-digit code such as "100" would
                    // sort before "41". The codes are not contiguous and jump from "53" to "60".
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

            // Course is the parent of most race data: categories, series, engagements, officials,
            // passages and results all cascade from it, as declared further down. Date is a
            // DateOnly kept as TEXT by the provider, and EnteteImage is an optional BLOB.
            modelBuilder.Entity("DrareTo.Domain.Entities.Course", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // ClassementEquipe, ClassementEquipeParPoints and ClassementEquipeParTemps are
                    // three independent INTEGER 0/1 columns. The schema does not stop more than
                    // one of them from being set at once.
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

                    b.Property<DateOnly>("Date")
                        .HasColumnType("TEXT");

                    b.Property<int>("DelaiPourcentage")
                        .HasColumnType("INTEGER");

                    b.Property<double>("DistanceKm")
                        .HasColumnType("REAL");

                    b.Property<double>("DistanceTourKm")
                        .HasColumnType("REAL");

                    b.Property<byte[]>("EnteteImage")
                        .HasColumnType("BLOB");

                    // This optional text column on Courses coexists with the FaitsDeCourse table
                    // that Up creates. Up does not read or move its contents.
                    b.Property<string>("FaitsDeCourse")
                        .HasColumnType("TEXT");

                    // GrilleDePrixId is a plain nullable integer with no index and no declared
                    // relationship, so the database does not require it to match a GrillesDePrix
                    // row.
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

                    // Type is a non-null integer. Any enumeration behind it is stored by number,
                    // so renumbering its members would change the meaning of existing rows.
                    b.Property<int>("Type")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("ClubOrganisateurId");

                    b.ToTable("Courses");
                });

            // Montant is a nullable decimal stored in a TEXT column, as the column type shows,
            // rather than in a numeric SQLite column. Statut is a non-null integer.
            modelBuilder.Entity("DrareTo.Domain.Entities.Engagement", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Categorie")
                        .HasColumnType("TEXT");

                    b.Property<int>("CourseId")
                        .HasColumnType("INTEGER");

                    // Dossard is non-null, so every engagement stores a number, 0 by default.
                    // Combined with the unique index below, two engagements of the same course
                    // both left at 0 make the second insert fail.
                    b.Property<int>("Dossard")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Internet")
                        .HasColumnType("INTEGER");

                    b.Property<int>("LicencieId")
                        .HasColumnType("INTEGER");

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

                    // This unique index allows each bib number only once per course. For example,
                    // course 5 can hold Dossard 12 once, while course 6 can also use 12. Inserting
                    // a second engagement in course 5 with Dossard 12 raises a constraint error on
                    // save.
                    b.HasIndex("CourseId", "Dossard")
                        .IsUnique();

                    // This index is not unique, so a transponder number may appear on several
                    // engagements of a course, and several rows may leave it null.
                    b.HasIndex("CourseId", "NumeroTranspondeur");

                    b.ToTable("Engagements");
                });

            // These columns match the table that Up creates. No relationship block further down
            // mentions FaitDeCourse, and Course lists no navigation to it, so these rows are tied
            // to a course only by the CourseId value.
            modelBuilder.Entity("DrareTo.Domain.Entities.FaitDeCourse", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("CourseId")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("Dossard")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("EngagementId")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("EstCoureur")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Fait")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("NomPrenom")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Penalite")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("CourseId");

                    b.ToTable("FaitsDeCourse");
                });

            // GrilleCxLigne has no index and no foreign key. CourseId and EngagementId are
            // non-null plain integers, so rows stay after their course or engagement is deleted.
            // NomPrenom and Ranking are required, while Club and UciId may be null.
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

                    b.Property<string>("NomPrenom")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("OrdreClassement")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Ranking")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("TypeGrille")
                        .HasColumnType("INTEGER");

                    b.Property<string>("UciId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("GrillesCx");
                });

            // Nom is required with a limit of 60. The Prix collection declared further down
            // belongs to PrixGrille rows, which cascade when a grid is deleted.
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

            // Id maps to IDGrille_de_prix and must be supplied by the caller. EstLocal has no
            // column name override, so its column is EstLocal. No relationship links this table to
            // Prix_fédération, even though PrixFederation holds a GrilleId.
            modelBuilder.Entity("DrareTo.Domain.Entities.GrilleDePrixFfc", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IDGrille_de_prix");

                    b.Property<bool>("EstLocal")
                        .HasColumnType("INTEGER");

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

            // ClubId is nullable and becomes a SetNull foreign key to Clubs. Engagements reference
            // a Licencie with Restrict, so a Licencie cannot be deleted while any engagement still
            // points to it. Nom, Prenom and NumeroLicence are required.
            modelBuilder.Entity("DrareTo.Domain.Entities.Licencie", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Categorie")
                        .HasColumnType("TEXT");

                    b.Property<int?>("ClubId")
                        .HasColumnType("INTEGER");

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

                    // This unique index gives each license number at most one Licencie row.
                    // Because the match is an exact string comparison, values that differ only in
                    // spacing or case count as different numbers.
                    b.HasIndex("NumeroLicence")
                        .IsUnique();

                    b.ToTable("Licencies");
                });

            // CourseId is required and cascades, so deleting a course removes its officials. Role
            // is a non-null integer, and the remaining text columns are optional with lengths that
            // SQLite does not enforce.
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

                    b.Property<int>("Role")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("CourseId");

                    b.ToTable("Officiels");
                });

            // Parametres has no relationships. DecoderHost and DecoderMode are required, and
            // DecoderPort is a non-null integer. ComiteRegionalCode is a nullable integer with no
            // foreign key, whereas ComiteRegional.Code is text, so the two are not linked by the
            // schema.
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

            // A Passage keeps its transponder number as text, limited to 12 characters like
            // Transpondeur.Numero, but it has no foreign key to Transpondeurs, so the link exists
            // only by value. EngagementId is nullable, so a passage can be stored before it is
            // matched to an engagement. HorodatageReception and TempsPassage are kept as TEXT by
            // the provider.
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

                    b.Property<DateTime>("HorodatageReception")
                        .HasColumnType("TEXT");

                    b.Property<bool>("Manuel")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("NiveauBatterie")
                        .HasColumnType("INTEGER");

                    b.Property<int>("NumeroTour")
                        .HasColumnType("INTEGER");

                    b.Property<string>("NumeroTranspondeur")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("TEXT");

                    b.Property<int?>("PuissanceReception")
                        .HasColumnType("INTEGER");

                    b.Property<TimeSpan>("TempsPassage")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // EngagementId is indexed for lookups by engagement. Its SetNull relationship
                    // means deleting an engagement keeps the passages and clears this column.
                    b.HasIndex("EngagementId");

                    // This index is not unique. It serves queries that filter passages by course
                    // and by reception time.
                    b.HasIndex("CourseId", "HorodatageReception");

                    // This unique index stores each combination of course, transponder and passage
                    // time only once. For example, a second row for course 3 with the same
                    // transponder and a TempsPassage of 00:12:34.5 fails on save, while the same
                    // transponder at 00:12:35.0 is accepted.
                    b.HasIndex("CourseId", "NumeroTranspondeur", "TempsPassage")
                        .IsUnique();

                    b.ToTable("Passages");
                });

            // Id maps to IDPrix_fédération and must be supplied by the caller. GrilleId maps to
            // the Grille_de_prix column and is indexed, but it has no declared relationship. The
            // declared decimal(10,2) type is not enforced by SQLite, which does not check
            // precision or scale.
            modelBuilder.Entity("DrareTo.Domain.Entities.PrixFederation", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IDPrix_fédération");

                    b.Property<bool>("EstLocal")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("GrilleId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("Grille_de_prix");

                    b.Property<int?>("Place")
                        .HasColumnType("INTEGER")
                        .HasColumnName("place");

                    b.Property<decimal?>("Prix")
                        .HasColumnType("decimal(10,2)")
                        .HasColumnName("prix");

                    b.HasKey("Id");

                    b.HasIndex("GrilleId");

                    b.ToTable("Prix_fédération", (string)null);
                });

            // Montant and Place are both required. Place has no unique index, so a grid can hold
            // two prizes for the same place. The rows cascade when their GrilleDePrix is deleted.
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

            // Temps, Penalite and RangScratch are nullable, so a result can exist without a time
            // or a rank. ToursDeRetard and NombreDeTours are non-null integers, 0 by default.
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

                    b.Property<int>("ToursDeRetard")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // This unique index allows at most one ResultatEtape per engagement, which
                    // enforces the one-to-one link declared further down.
                    b.HasIndex("EngagementId")
                        .IsUnique();

                    // Because EngagementId alone is already unique, every CourseId and
                    // EngagementId pair is unique too, so this second index rejects nothing that
                    // the first one accepts.
                    b.HasIndex("CourseId", "EngagementId")
                        .IsUnique();

                    b.ToTable("ResultatsEtapes");
                });

            // SerieCourse has the same columns as CategorieCourse and also cascades from its
            // course. Libelle is required, while DistanceKm and NombreDeTours are optional.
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

            // Id maps to IDSérie_possible and must be supplied by the caller. Apart from the
            // column names, the layout matches CategoriePossible.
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

            // Numero is required, limited to 12 characters and unique, so each transponder number
            // appears once in the table. NumeroRapide is optional and not unique.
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

                    // The index compares exact strings, so values that differ only in case or in
                    // padding are stored as separate transponders.
                    b.HasIndex("Numero")
                        .IsUnique();

                    b.ToTable("Transpondeurs");
                });

            // Calling Entity again for a type that was already configured adds to the same entity.
            // This section declares the foreign keys only after every entity's columns exist in
            // the model.
            modelBuilder.Entity("DrareTo.Domain.Entities.CategorieCourse", b =>
                {
                    // The relationship is required and cascades, so deleting a course deletes its
                    // categories with it.
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany("Categories")
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Course");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Club", b =>
                {
                    // The relationship is optional: removing a ComiteRegional sets
                    // ComiteRegionalId to null on its clubs instead of deleting them.
                    b.HasOne("DrareTo.Domain.Entities.ComiteRegional", "ComiteRegional")
                        .WithMany("Clubs")
                        .HasForeignKey("ComiteRegionalId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("ComiteRegional");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Course", b =>
                {
                    // The navigation is named ClubOrganisateur, but it targets Club and the Clubs
                    // table. WithMany has no argument, so Club has no collection of its courses.
                    // Deleting a club clears ClubOrganisateurId on its courses.
                    b.HasOne("DrareTo.Domain.Entities.Club", "ClubOrganisateur")
                        .WithMany()
                        .HasForeignKey("ClubOrganisateurId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("ClubOrganisateur");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Engagement", b =>
                {
                    // Deleting a course deletes its engagements. Those deletes then cascade to
                    // each engagement's ResultatEtape and set EngagementId to null on passages
                    // that have not already been removed with the course.
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany("Engagements")
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // With Restrict, deleting a Licencie that still has engagements fails, so the
                    // engagements must be removed or reassigned first.
                    b.HasOne("DrareTo.Domain.Entities.Licencie", "Licencie")
                        .WithMany("Engagements")
                        .HasForeignKey("LicencieId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Course");

                    b.Navigation("Licencie");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Licencie", b =>
                {
                    // Deleting a club keeps its licensees and sets their ClubId to null.
                    b.HasOne("DrareTo.Domain.Entities.Club", "Club")
                        .WithMany()
                        .HasForeignKey("ClubId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Club");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Officiel", b =>
                {
                    // Officials belong to exactly one course and are deleted with it.
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany("Officiels")
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Course");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Passage", b =>
                {
                    // Passages cascade from the course. They are removed with it even when an
                    // engagement is still attached.
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany("Passages")
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // The engagement link is optional, so passages can stay unmatched, and
                    // deleting an engagement sets this column to null.
                    b.HasOne("DrareTo.Domain.Entities.Engagement", "Engagement")
                        .WithMany("Passages")
                        .HasForeignKey("EngagementId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Course");

                    b.Navigation("Engagement");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.PrixGrille", b =>
                {
                    // Prize lines cannot exist without their grid and are deleted along with it.
                    b.HasOne("DrareTo.Domain.Entities.GrilleDePrix", "GrilleDePrix")
                        .WithMany("Prix")
                        .HasForeignKey("GrilleDePrixId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("GrilleDePrix");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.ResultatEtape", b =>
                {
                    // WithMany has no name, so Course has no navigation to its results. Results
                    // are still deleted when their course is deleted.
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany()
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // For a one-to-one relationship, HasForeignKey must name the dependent type;
                    // here that places the key on ResultatEtape.EngagementId. Deleting an
                    // engagement also deletes its result.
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
                    // Series follow the same required cascade from the course as categories.
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany("Series")
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Course");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.ComiteRegional", b =>
                {
                    // Clubs is the inverse collection of the SetNull relationship declared on
                    // Club.
                    b.Navigation("Clubs");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Course", b =>
                {
                    // Course exposes these five collections only. ResultatEtape and FaitDeCourse
                    // rows are reached by querying on CourseId, not through a navigation.
                    b.Navigation("Categories");

                    b.Navigation("Engagements");

                    b.Navigation("Officiels");

                    b.Navigation("Passages");

                    b.Navigation("Series");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Engagement", b =>
                {
                    b.Navigation("Passages");

                    // Resultat is a single reference on the one-to-one relationship, and it stays
                    // null for an engagement with no ResultatEtape row.
                    b.Navigation("Resultat");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.GrilleDePrix", b =>
                {
                    // Prix is the collection side of PrixGrille's required relationship, which
                    // cascades on delete.
                    b.Navigation("Prix");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Licencie", b =>
                {
                    // This is the collection whose non-empty state blocks deleting the Licencie
                    // under the Restrict rule.
                    b.Navigation("Engagements");
                });
#pragma warning restore 612, 618
        }
    }
}
