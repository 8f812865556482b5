/*
 * Creates the whole SQLite schema in one step. Up builds fourteen tables, each principal table
 * before any table whose foreign keys point at it, then adds the indexes; Down drops the same
 * tables in reverse dependency order. Every key is an INTEGER with the Sqlite:Autoincrement
 * annotation, so ids come from the database and are not reused after a deletion. Dates, times and
 * durations are stored as TEXT and booleans as INTEGER. Removing a race cascades to everything
 * attached to it, while removing a club or committee only clears the links pointing at it.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DrareTo.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Code and Nom lengths (10, 60) are kept in the EF model; SQLite itself does not
            // enforce a length on TEXT columns.
            migrationBuilder.CreateTable(
                name: "ComitesRegionaux",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Code = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false),
                    Nom = table.Column<string>(type: "TEXT", maxLength: 60, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ComitesRegionaux", x => x.Id);
                });

            // Named prize grids; their per-place amounts live in PrixGrille, which is deleted
            // along with its grid.
            migrationBuilder.CreateTable(
                name: "GrillesDePrix",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Nom = table.Column<string>(type: "TEXT", maxLength: 60, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GrillesDePrix", x => x.Id);
                });

            // Settings row: decoder host, mode and port, a height in millimetres, page footer and
            // log and logo switches. ComiteRegionalCode is a plain integer, not a foreign key to
            // ComitesRegionaux.
            migrationBuilder.CreateTable(
                name: "Parametres",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ComiteRegionalCode = table.Column<int>(type: "INTEGER", nullable: true),
                    DecoderHost = table.Column<string>(type: "TEXT", nullable: false),
                    DecoderMode = table.Column<string>(type: "TEXT", nullable: false),
                    DecoderPort = table.Column<int>(type: "INTEGER", nullable: false),
                    HauteurEmargementMm = table.Column<double>(type: "REAL", nullable: false),
                    LogsActives = table.Column<bool>(type: "INTEGER", nullable: false),
                    PiedDePage = table.Column<string>(type: "TEXT", nullable: true),
                    VoirLogoFfc = table.Column<bool>(type: "INTEGER", nullable: false),
                    VoirLogoUci = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Parametres", x => x.Id);
                });

            // Transponder stock: Numero holds up to 12 characters and is unique (index at the
            // end), while NumeroRapide is optional and not unique. No foreign key ties these rows
            // to Engagements, which keep the number as text.
            migrationBuilder.CreateTable(
                name: "Transpondeurs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Disponible = table.Column<bool>(type: "INTEGER", nullable: false),
                    Numero = table.Column<string>(type: "TEXT", maxLength: 12, nullable: false),
                    NumeroRapide = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Transpondeurs", x => x.Id);
                });

            // Clubs, each optionally attached to a committee.
            migrationBuilder.CreateTable(
                name: "Clubs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ComiteRegionalId = table.Column<int>(type: "INTEGER", nullable: true),
                    CodeFFC = table.Column<string>(type: "TEXT", nullable: true),
                    Nom = table.Column<string>(type: "TEXT", maxLength: 120, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Clubs", x => x.Id);
                    // SetNull: deleting a committee keeps its clubs and clears their
                    // ComiteRegionalId.
                    table.ForeignKey(
                        name: "FK_Clubs_ComitesRegionaux_ComiteRegionalId",
                        column: x => x.ComiteRegionalId,
                        principalTable: "ComitesRegionaux",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Amount for one place of a prize grid; Montant uses the type name decimal(10,2),
            // whereas Engagements.Montant is declared TEXT.
            migrationBuilder.CreateTable(
                name: "PrixGrille",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    GrilleDePrixId = table.Column<int>(type: "INTEGER", nullable: false),
                    Montant = table.Column<decimal>(type: "decimal(10,2)", nullable: false),
                    Place = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PrixGrille", x => x.Id);
                    // Cascade: deleting a grid deletes its places and amounts.
                    table.ForeignKey(
                        name: "FK_PrixGrille_GrillesDePrix_GrilleDePrixId",
                        column: x => x.GrilleDePrixId,
                        principalTable: "GrillesDePrix",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Races. ClubOrganisateurId and GrilleDePrixId are optional links, the header image is
            // a BLOB and Date is a DateOnly kept as TEXT.
            migrationBuilder.CreateTable(
                name: "Courses",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ClubOrganisateurId = table.Column<int>(type: "INTEGER", nullable: true),
                    GrilleDePrixId = table.Column<int>(type: "INTEGER", nullable: true),
                    ClassementEquipe = table.Column<bool>(type: "INTEGER", nullable: false),
                    ClassementEquipeNbCoureurs = table.Column<int>(type: "INTEGER", nullable: false),
                    ClassementEquipeParPoints = table.Column<bool>(type: "INTEGER", nullable: false),
                    ClassementEquipeParTemps = table.Column<bool>(type: "INTEGER", nullable: false),
                    CodeEpreuve = table.Column<string>(type: "TEXT", nullable: true),
                    Communique = table.Column<string>(type: "TEXT", nullable: true),
                    Date = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    DelaiPourcentage = table.Column<int>(type: "INTEGER", nullable: false),
                    DistanceKm = table.Column<double>(type: "REAL", nullable: false),
                    DistanceTourKm = table.Column<double>(type: "REAL", nullable: false),
                    EnteteImage = table.Column<byte[]>(type: "BLOB", nullable: true),
                    FaitsDeCourse = table.Column<string>(type: "TEXT", nullable: true),
                    Lieu = table.Column<string>(type: "TEXT", nullable: true),
                    Nom = table.Column<string>(type: "TEXT", maxLength: 120, nullable: false),
                    NombreDeTours = table.Column<int>(type: "INTEGER", nullable: false),
                    Type = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Courses", x => x.Id);
                    // ClubOrganisateurId points at Clubs; deleting that club keeps the race and
                    // clears the link.
                    table.ForeignKey(
                        name: "FK_Courses_Clubs_ClubOrganisateurId",
                        column: x => x.ClubOrganisateurId,
                        principalTable: "Clubs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Deleting a prize grid keeps the races that used it with GrilleDePrixId set
                    // to null, while the grid's PrixGrille rows go with it by cascade.
                    table.ForeignKey(
                        name: "FK_Courses_GrillesDePrix_GrilleDePrixId",
                        column: x => x.GrilleDePrixId,
                        principalTable: "GrillesDePrix",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Licensed riders. NumeroLicence is required and unique across the table (index
            // below). UciId is free text, which GrilleCxService reduces to its digits when
            // matching against rankings.
            migrationBuilder.CreateTable(
                name: "Licencies",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ClubId = table.Column<int>(type: "INTEGER", nullable: true),
                    Categorie = table.Column<string>(type: "TEXT", nullable: true),
                    DateNaissance = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    Nationalite = table.Column<string>(type: "TEXT", nullable: true),
                    Nip = table.Column<string>(type: "TEXT", nullable: true),
                    Nom = table.Column<string>(type: "TEXT", maxLength: 80, nullable: false),
                    NumeroLicence = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Prenom = table.Column<string>(type: "TEXT", maxLength: 80, nullable: false),
                    Sexe = table.Column<string>(type: "TEXT", nullable: true),
                    UciId = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Licencies", x => x.Id);
                    // Deleting a club keeps its riders and clears their ClubId.
                    table.ForeignKey(
                        name: "FK_Licencies_Clubs_ClubId",
                        column: x => x.ClubId,
                        principalTable: "Clubs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Categories of a race with a start offset in seconds and an optional distance and lap
            // count; SeriesCourse below has the same columns.
            migrationBuilder.CreateTable(
                name: "CategoriesCourse",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CourseId = table.Column<int>(type: "INTEGER", nullable: false),
                    DecalageSecondes = table.Column<int>(type: "INTEGER", nullable: false),
                    DistanceKm = table.Column<double>(type: "REAL", nullable: true),
                    Libelle = table.Column<string>(type: "TEXT", nullable: false),
                    NombreDeTours = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CategoriesCourse", x => x.Id);
                    // Deleted with their race.
                    table.ForeignKey(
                        name: "FK_CategoriesCourse_Courses_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Courses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Officials of a race, with Role stored as an integer; deleted with the race.
            migrationBuilder.CreateTable(
                name: "Officiels",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CourseId = table.Column<int>(type: "INTEGER", nullable: false),
                    ComiteRegional = table.Column<string>(type: "TEXT", maxLength: 60, nullable: true),
                    NomPrenom = table.Column<string>(type: "TEXT", maxLength: 120, nullable: true),
                    Qualification = table.Column<string>(type: "TEXT", maxLength: 60, nullable: true),
                    Role = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Officiels", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Officiels_Courses_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Courses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Series of a race, shaped like CategoriesCourse and deleted with the race by the same
            // cascade.
            migrationBuilder.CreateTable(
                name: "SeriesCourse",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CourseId = table.Column<int>(type: "INTEGER", nullable: false),
                    DecalageSecondes = table.Column<int>(type: "INTEGER", nullable: false),
                    DistanceKm = table.Column<double>(type: "REAL", nullable: true),
                    Libelle = table.Column<string>(type: "TEXT", nullable: false),
                    NombreDeTours = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SeriesCourse", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SeriesCourse_Courses_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Courses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Entries: one rider in one race, with bib, category, series, payment, transponder
            // number and status. Dossard is required, so every entry has a number, and
            // IX_Engagements_CourseId_Dossard keeps it unique within a race.
            migrationBuilder.CreateTable(
                name: "Engagements",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CourseId = table.Column<int>(type: "INTEGER", nullable: false),
                    LicencieId = table.Column<int>(type: "INTEGER", nullable: false),
                    Categorie = table.Column<string>(type: "TEXT", nullable: true),
                    Dossard = table.Column<int>(type: "INTEGER", nullable: false),
                    Internet = table.Column<bool>(type: "INTEGER", nullable: false),
                    Montant = table.Column<decimal>(type: "TEXT", nullable: true),
                    NumeroTranspondeur = table.Column<string>(type: "TEXT", nullable: true),
                    Paye = table.Column<bool>(type: "INTEGER", nullable: false),
                    Serie = table.Column<string>(type: "TEXT", nullable: true),
                    Statut = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Engagements", x => x.Id);
                    // Deleting a race deletes its entries.
                    table.ForeignKey(
                        name: "FK_Engagements_Courses_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Courses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict: a rider with at least one entry cannot be deleted until those
                    // entries are gone.
                    table.ForeignKey(
                        name: "FK_Engagements_Licencies_LicencieId",
                        column: x => x.LicencieId,
                        principalTable: "Licencies",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Decoder readings per race: transponder number, loop, lap number, reception
            // timestamp, race time and optional battery and signal values. EngagementId is
            // optional, so a reading whose chip matches no entry can still be stored.
            migrationBuilder.CreateTable(
                name: "Passages",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CourseId = table.Column<int>(type: "INTEGER", nullable: false),
                    EngagementId = table.Column<int>(type: "INTEGER", nullable: true),
                    Boucle = table.Column<int>(type: "INTEGER", nullable: false),
                    HorodatageReception = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Manuel = table.Column<bool>(type: "INTEGER", nullable: false),
                    NiveauBatterie = table.Column<int>(type: "INTEGER", nullable: true),
                    NumeroTour = table.Column<int>(type: "INTEGER", nullable: false),
                    NumeroTranspondeur = table.Column<string>(type: "TEXT", maxLength: 12, nullable: false),
                    PuissanceReception = table.Column<int>(type: "INTEGER", nullable: true),
                    TempsPassage = table.Column<TimeSpan>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Passages", x => x.Id);
                    // Deleted with their race.
                    table.ForeignKey(
                        name: "FK_Passages_Courses_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Courses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // SetNull: deleting an entry keeps its passages, detached from any entry.
                    table.ForeignKey(
                        name: "FK_Passages_Engagements_EngagementId",
                        column: x => x.EngagementId,
                        principalTable: "Engagements",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Per-entry results: lap count, optional time, penalty and scratch rank, and a status
            // stored as an integer.
            migrationBuilder.CreateTable(
                name: "ResultatsEtapes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CourseId = table.Column<int>(type: "INTEGER", nullable: false),
                    EngagementId = table.Column<int>(type: "INTEGER", nullable: false),
                    NombreDeTours = table.Column<int>(type: "INTEGER", nullable: false),
                    Penalite = table.Column<TimeSpan>(type: "TEXT", nullable: true),
                    RangScratch = table.Column<int>(type: "INTEGER", nullable: true),
                    Statut = table.Column<int>(type: "INTEGER", nullable: false),
                    Temps = table.Column<TimeSpan>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ResultatsEtapes", x => x.Id);
                    // Cascade on both links: a result goes when either its race or its entry is
                    // deleted.
                    table.ForeignKey(
                        name: "FK_ResultatsEtapes_Courses_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Courses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_ResultatsEtapes_Engagements_EngagementId",
                        column: x => x.EngagementId,
                        principalTable: "Engagements",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Non-unique indexes on the foreign-key columns. SQLite does not create these by
            // itself; they serve joins and the lookups made when a parent row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_CategoriesCourse_CourseId",
                table: "CategoriesCourse",
                column: "CourseId");

            migrationBuilder.CreateIndex(
                name: "IX_Clubs_ComiteRegionalId",
                table: "Clubs",
                column: "ComiteRegionalId");

            migrationBuilder.CreateIndex(
                name: "IX_Courses_ClubOrganisateurId",
                table: "Courses",
                column: "ClubOrganisateurId");

            migrationBuilder.CreateIndex(
                name: "IX_Courses_GrilleDePrixId",
                table: "Courses",
                column: "GrilleDePrixId");

            // Unique bib per race. Writing two swapped bibs directly would collide, which is why
            // ReattribuerDossardsAsync in GrilleCxService first moves changed entries to negative
            // temporary numbers (minus their Id) and only then writes the final ones.
            migrationBuilder.CreateIndex(
                name: "IX_Engagements_CourseId_Dossard",
                table: "Engagements",
                columns: new[] { "CourseId", "Dossard" },
                unique: true);

            // Not unique: the same transponder number may appear on several entries of a race, and
            // NULL numbers are allowed.
            migrationBuilder.CreateIndex(
                name: "IX_Engagements_CourseId_NumeroTranspondeur",
                table: "Engagements",
                columns: new[] { "CourseId", "NumeroTranspondeur" });

            // Lets the Restrict rule on a rider's deletion find that rider's entries without a
            // full scan.
            migrationBuilder.CreateIndex(
                name: "IX_Engagements_LicencieId",
                table: "Engagements",
                column: "LicencieId");

            migrationBuilder.CreateIndex(
                name: "IX_Licencies_ClubId",
                table: "Licencies",
                column: "ClubId");

            // One rider row per licence number; inserting a second row with the same NumeroLicence
            // fails.
            migrationBuilder.CreateIndex(
                name: "IX_Licencies_NumeroLicence",
                table: "Licencies",
                column: "NumeroLicence",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Officiels_CourseId",
                table: "Officiels",
                column: "CourseId");

            // Non-unique: several passages may share a reception timestamp within a race.
            migrationBuilder.CreateIndex(
                name: "IX_Passages_CourseId_HorodatageReception",
                table: "Passages",
                columns: new[] { "CourseId", "HorodatageReception" });

            // Rejects a second passage of the same transponder at the same race time in one race,
            // so storing the same reading twice fails on insert.
            migrationBuilder.CreateIndex(
                name: "IX_Passages_CourseId_NumeroTranspondeur_TempsPassage",
                table: "Passages",
                columns: new[] { "CourseId", "NumeroTranspondeur", "TempsPassage" },
                unique: true);

            // Lets the SetNull on Passages find the rows of a deleted entry without a full scan.
            migrationBuilder.CreateIndex(
                name: "IX_Passages_EngagementId",
                table: "Passages",
                column: "EngagementId");

            migrationBuilder.CreateIndex(
                name: "IX_PrixGrille_GrilleDePrixId",
                table: "PrixGrille",
                column: "GrilleDePrixId");

            // One result per entry within a race.
            migrationBuilder.CreateIndex(
                name: "IX_ResultatsEtapes_CourseId_EngagementId",
                table: "ResultatsEtapes",
                columns: new[] { "CourseId", "EngagementId" },
                unique: true);

            // Unique on EngagementId alone: at most one ResultatsEtapes row per entry across all
            // races.
            migrationBuilder.CreateIndex(
                name: "IX_ResultatsEtapes_EngagementId",
                table: "ResultatsEtapes",
                column: "EngagementId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_SeriesCourse_CourseId",
                table: "SeriesCourse",
                column: "CourseId");

            // Each transponder number exists once in the stock.
            migrationBuilder.CreateIndex(
                name: "IX_Transpondeurs_Numero",
                table: "Transpondeurs",
                column: "Numero",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dependent tables go first, so no foreign key still points at a table being dropped;
            // dropping a table also drops its indexes.
            migrationBuilder.DropTable(
                name: "CategoriesCourse");

            migrationBuilder.DropTable(
                name: "Officiels");

            migrationBuilder.DropTable(
                name: "Parametres");

            migrationBuilder.DropTable(
                name: "Passages");

            migrationBuilder.DropTable(
                name: "PrixGrille");

            migrationBuilder.DropTable(
                name: "ResultatsEtapes");

            migrationBuilder.DropTable(
                name: "SeriesCourse");

            migrationBuilder.DropTable(
                name: "Transpondeurs");

            // Engagements only after Passages and ResultatsEtapes, which reference it.
            migrationBuilder.DropTable(
                name: "Engagements");

            // Courses after every table holding a CourseId, including Engagements.
            migrationBuilder.DropTable(
                name: "Courses");

            // Licencies after Engagements, the only table referencing it.
            migrationBuilder.DropTable(
                name: "Licencies");

            // GrillesDePrix after PrixGrille and Courses, both of which reference it.
            migrationBuilder.DropTable(
                name: "GrillesDePrix");

            // Clubs after Courses and Licencies; ComitesRegionaux, referenced only by Clubs, goes
            // last.
            migrationBuilder.DropTable(
                name: "Clubs");

            migrationBuilder.DropTable(
                name: "ComitesRegionaux");
        }
    }
}
