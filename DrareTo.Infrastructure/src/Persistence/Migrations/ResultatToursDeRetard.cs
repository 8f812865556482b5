/*
 * Adds the non-null integer column ToursDeRetard to ResultatsEtapes, and Down removes it again.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DrareTo.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class ResultatToursDeRetard : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A non-nullable column added to an existing table needs a default so current rows can
            // be filled; each receives 0.
            migrationBuilder.AddColumn<int>(
                name: "ToursDeRetard",
                table: "ResultatsEtapes",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "ToursDeRetard",
                table: "ResultatsEtapes");
        }
    }
}
