/*
 * Adds a non-null boolean EstLocal column to the Prix_fédération and Grille_de_prix tables, and
 * Down drops both again; the designer half of this class records the resulting model, in which
 * both entities carry EstLocal.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DrareTo.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class GrillesPrixLocales : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so defaultValue gives rows already in the table false,
            // stored as 0 in the INTEGER column.
            migrationBuilder.AddColumn<bool>(
                name: "EstLocal",
                table: "Prix_fédération",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "EstLocal",
                table: "Grille_de_prix",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any EstLocal values written since Up ran.
            migrationBuilder.DropColumn(
                name: "EstLocal",
                table: "Prix_fédération");

            migrationBuilder.DropColumn(
                name: "EstLocal",
                table: "Grille_de_prix");
        }
    }
}
