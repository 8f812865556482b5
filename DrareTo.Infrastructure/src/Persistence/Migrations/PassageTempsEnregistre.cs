/*
 * Schema migration that adds a non-null duration column to Passages and fills it from each row's
 * existing TempsPassage value; Down removes it again.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DrareTo.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class PassageTempsEnregistre : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows need a value for a non-null column, so they get a zero duration until
            // the copy below overwrites it.
            migrationBuilder.AddColumn<TimeSpan>(
                name: "TempsPassageEnregistre",
                table: "Passages",
                type: "TEXT",
                nullable: false,
                defaultValue: new TimeSpan(0, 0, 0, 0, 0));

            // Must run after AddColumn.
            migrationBuilder.Sql("UPDATE \"Passages\" SET \"TempsPassageEnregistre\" = \"TempsPassage\";");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops only the copy; TempsPassage is left untouched.
            migrationBuilder.DropColumn(
                name: "TempsPassageEnregistre",
                table: "Passages");
        }
    }
}
