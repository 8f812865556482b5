/*
 * Schema step that adds a non-nullable EstLocal flag to Série_possible and Catégorie_possible and
 * creates the AdressesMail table. Down drops the table and then both columns, the reverse of Up.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DrareTo.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class EmailsEtCategoriesLocales : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQLite only adds a NOT NULL column when a default is given, so existing rows get
            // false.
            migrationBuilder.AddColumn<bool>(
                name: "EstLocal",
                table: "Série_possible",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "EstLocal",
                table: "Catégorie_possible",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            // Autoincrement makes SQLite issue keys that are never reused, matching the
            // ValueGeneratedOnAdd key in the model.
            migrationBuilder.CreateTable(
                name: "AdressesMail",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Nom = table.Column<string>(type: "TEXT", maxLength: 250, nullable: false),
                    Mail = table.Column<string>(type: "TEXT", maxLength: 300, nullable: false),
                    Type = table.Column<string>(type: "TEXT", maxLength: 60, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AdressesMail", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops the table first, reversing the order in which Up made its changes.
            migrationBuilder.DropTable(
                name: "AdressesMail");

            migrationBuilder.DropColumn(
                name: "EstLocal",
                table: "Série_possible");

            migrationBuilder.DropColumn(
                name: "EstLocal",
                table: "Catégorie_possible");
        }
    }
}
