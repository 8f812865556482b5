/*
 * Adds a required boolean ChronoTagActif column to the Parametres table, and Down removes it again
 * so that EF Core can apply or revert the change.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using DrareTo.Domain.Entities;

#nullable disable

namespace DrareTo.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class ChronoTagActif : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, rows that already exist need a value, and the
            // default of true supplies it.
            migrationBuilder.AddColumn<bool>(
                name: "ChronoTagActif",
                table: "Parametres",
                type: "INTEGER",
                nullable: false,
                defaultValue: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any stored values are lost here, so running Up again sets every row back to true.
            migrationBuilder.DropColumn(
                name: "ChronoTagActif",
                table: "Parametres");
        }
    }
}
