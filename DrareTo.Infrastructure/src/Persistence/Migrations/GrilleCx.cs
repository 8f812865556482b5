/*
 * Creates the GrillesCx table in the SQLite schema on Up and drops it on Down, so applying then
 * reverting this migration leaves the schema as it was. Each row holds a bib number, line, ranking
 * order and rider text for one course.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DrareTo.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class GrilleCx : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // CourseId and EngagementId are plain integer columns without foreign keys or indexes,
            // so deleting a course or engagement does not remove these rows.
            migrationBuilder.CreateTable(
                name: "GrillesCx",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TypeGrille = table.Column<int>(type: "INTEGER", nullable: false),
                    Dossard = table.Column<int>(type: "INTEGER", nullable: false),
                    Ligne = table.Column<int>(type: "INTEGER", nullable: false),
                    OrdreClassement = table.Column<int>(type: "INTEGER", nullable: false),
                    NomPrenom = table.Column<string>(type: "TEXT", nullable: false),
                    UciId = table.Column<string>(type: "TEXT", nullable: true),
                    Club = table.Column<string>(type: "TEXT", nullable: true),
                    Ranking = table.Column<string>(type: "TEXT", nullable: false),
                    CourseId = table.Column<int>(type: "INTEGER", nullable: false),
                    EngagementId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Id is the only constraint; duplicate Dossard values within one CourseId are
                    // accepted.
                    table.PrimaryKey("PK_GrillesCx", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // All stored rows are lost; no other table references this one.
            migrationBuilder.DropTable(
                name: "GrillesCx");
        }
    }
}
