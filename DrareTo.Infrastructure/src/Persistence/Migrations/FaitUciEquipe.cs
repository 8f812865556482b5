/*
 * Adds two optional text columns, Equipe and UciId, to the FaitsDeCourse table, and Down removes
 * them again so the schema returns to its earlier shape.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace DrareTo.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class FaitUciEquipe : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in the table simply get NULL and need no default value.
            migrationBuilder.AddColumn<string>(
                name: "Equipe",
                table: "FaitsDeCourse",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "UciId",
                table: "FaitsDeCourse",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any values stored in them; rolling back loses that
            // data.
            migrationBuilder.DropColumn(
                name: "Equipe",
                table: "FaitsDeCourse");

            migrationBuilder.DropColumn(
                name: "UciId",
                table: "FaitsDeCourse");
        }
    }
}
