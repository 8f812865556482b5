/*
 * Adds five reference tables with French, partly accented names: Catégorie_possible,
 * Grille_de_prix, Prix_fédération, Série_possible and Club_organisateurs. Up creates each table
 * with a primary key on its ID column and adds an index on the two integer columns that refer to
 * other rows. Down drops all five tables along with their rows. No foreign-key constraint is
 * created, so those integer columns are not checked against any table.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DrareTo.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class ReferencesFfc : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only the name column is NOT NULL. The two abbreviation columns and the country code
            // accept null, and EstActif is a required INTEGER holding 0 or 1.
            migrationBuilder.CreateTable(
                name: "Catégorie_possible",
                columns: table => new
                {
                    IDCatégorie_possible = table.Column<int>(type: "INTEGER", nullable: false),
                    ordre_catégorie_possible = table.Column<int>(type: "INTEGER", nullable: true),
                    nom_catégorie_possible = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    abrev_1_catégorie = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    abrev_2_catégorie = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    PaysCaté = table.Column<string>(type: "TEXT", maxLength: 3, nullable: true),
                    EstActif = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Catégorie_possible", x => x.IDCatégorie_possible);
                });

            // Every column except the key is nullable, so a grid row can exist with only its ID.
            migrationBuilder.CreateTable(
                name: "Grille_de_prix",
                columns: table => new
                {
                    IDGrille_de_prix = table.Column<int>(type: "INTEGER", nullable: false),
                    Nom_de_la_grille = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    nombre_de_prix = table.Column<int>(type: "INTEGER", nullable: true),
                    ordre_classement = table.Column<int>(type: "INTEGER", nullable: true),
                    PaysGrillePrix = table.Column<string>(type: "TEXT", maxLength: 3, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Grille_de_prix", x => x.IDGrille_de_prix);
                });

            // Grille_de_prix here is a column, not the table. It holds an integer that no
            // constraint ties to the table of the same name. SQLite accepts the decimal(10,2) type
            // name without enforcing its precision.
            migrationBuilder.CreateTable(
                name: "Prix_fédération",
                columns: table => new
                {
                    IDPrix_fédération = table.Column<int>(type: "INTEGER", nullable: false),
                    Grille_de_prix = table.Column<int>(type: "INTEGER", nullable: true),
                    place = table.Column<int>(type: "INTEGER", nullable: true),
                    prix = table.Column<decimal>(type: "decimal(10,2)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Prix_fédération", x => x.IDPrix_fédération);
                });

            // Same column layout as Catégorie_possible, with série column names.
            migrationBuilder.CreateTable(
                name: "Série_possible",
                columns: table => new
                {
                    IDSérie_possible = table.Column<int>(type: "INTEGER", nullable: false),
                    ordre_série_possible = table.Column<int>(type: "INTEGER", nullable: true),
                    nom_série_possible = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    Abrev_1_série = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    Abrev_2_série = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    PaysSerie = table.Column<string>(type: "TEXT", maxLength: 3, nullable: true),
                    EstActif = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Série_possible", x => x.IDSérie_possible);
                });

            // Must come after the CreateTable of Prix_fédération, since the index needs the table
            // to exist. It serves lookups of prizes by grid.
            migrationBuilder.CreateIndex(
                name: "IX_Prix_fédération_Grille_de_prix",
                table: "Prix_fédération",
                column: "Grille_de_prix");

            // nom_du_club is required with a cap of 150 characters. comité_régional_lié is a
            // nullable integer with no constraint behind it.
            migrationBuilder.CreateTable(
                name: "Club_organisateurs",
                columns: table => new
                {
                    IDClub_organisateurs = table.Column<int>(type: "INTEGER", nullable: false),
                    comité_régional_lié = table.Column<int>(type: "INTEGER", nullable: true),
                    nom_du_club = table.Column<string>(type: "TEXT", maxLength: 150, nullable: false),
                    paysClub = table.Column<string>(type: "TEXT", maxLength: 3, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Club_organisateurs", x => x.IDClub_organisateurs);
                });

            // Indexes the committee column for lookups of clubs by committee.
            migrationBuilder.CreateIndex(
                name: "IX_Club_organisateurs_comité_régional_lié",
                table: "Club_organisateurs",
                column: "comité_régional_lié");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // None of the five tables references another through a constraint, so they can be
            // dropped in any order.
            migrationBuilder.DropTable(
                name: "Catégorie_possible");

            migrationBuilder.DropTable(
                name: "Grille_de_prix");

            // In SQLite, dropping a table also drops its indexes, so
            // IX_Prix_fédération_Grille_de_prix needs no separate DropIndex.
            migrationBuilder.DropTable(
                name: "Prix_fédération");

            migrationBuilder.DropTable(
                name: "Série_possible");

            // Dropping Club_organisateurs removes IX_Club_organisateurs_comité_régional_lié with
            // it for the same reason.
            migrationBuilder.DropTable(
                name: "Club_organisateurs");
        }
    }
}
