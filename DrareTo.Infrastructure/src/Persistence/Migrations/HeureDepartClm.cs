/*
 * Adds a nullable HeureDepart column to the Engagements table when this migration is applied, and
 * removes it when the migration is rolled back.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DrareTo.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class HeureDepartClm : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing Engagements rows need no default value; stored as TEXT to
            // match the TimeSpan? mapping of HeureDepart in the model.
            migrationBuilder.AddColumn<TimeSpan>(
                name: "HeureDepart",
                table: "Engagements",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any values already stored in it.
            migrationBuilder.DropColumn(
                name: "HeureDepart",
                table: "Engagements");
        }
    }
}
