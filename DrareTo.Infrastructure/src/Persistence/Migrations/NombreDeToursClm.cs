/*
 * Adds a required integer column NombreDeToursClm to the Courses table in Up and removes it in
 * Down; BuildTargetModel in the partial class describes the model once this column exists.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DrareTo.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class NombreDeToursClm : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing course rows get 0 because the column is non-nullable, so a default is
            // needed to fill them.
            migrationBuilder.AddColumn<int>(
                name: "NombreDeToursClm",
                table: "Courses",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // All stored values are lost on rollback; running Up again puts 0 back, not the
            // earlier values.
            migrationBuilder.DropColumn(
                name: "NombreDeToursClm",
                table: "Courses");
        }
    }
}
