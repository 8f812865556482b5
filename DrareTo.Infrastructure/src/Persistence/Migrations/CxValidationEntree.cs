/*
 * Adds a non-nullable boolean column CxValidationTroisEntrees to Parametres in Up and removes it
 * in Down.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DrareTo.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class CxValidationEntree : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Since the column is not nullable, every existing Parametres row receives true.
            migrationBuilder.AddColumn<bool>(
                name: "CxValidationTroisEntrees",
                table: "Parametres",
                type: "INTEGER",
                nullable: false,
                defaultValue: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards stored values, so running Up again resets them to true.
            migrationBuilder.DropColumn(
                name: "CxValidationTroisEntrees",
                table: "Parametres");
        }
    }
}
