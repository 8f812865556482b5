/*
 * Seeds the ComitesRegionaux table with twenty fixed rows on Up and removes exactly those rows, by
 * primary key, on Down. The same rows appear as HasData on ComiteRegional in the model snapshot in
 * the Designer partial, which EF Core compares against the current model when generating the next
 * migration. Changing a row here without changing the snapshot makes the two disagree, and the
 * next generated migration would then carry an unexpected data change.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DrareTo.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class SeedComitesRegionaux : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Ids are given explicitly rather than generated, so Up fails with a primary-key
            // conflict if any row with Id 1 to 20 already exists. Id and Code are separate values:
            // Id 1 carries Code "41", and Id 14 carries Code "60" because the codes jump after
            // "53". A lookup by committee code must therefore match the Code column, not derive
            // the Id. Code is stored as TEXT with a maximum length of 10, and Nom has a maximum
            // length of 60.
            migrationBuilder.InsertData(
                table: "ComitesRegionaux",
                columns: new[] { "Id", "Code", "Nom" },
                values: new object[,]
                {
                    { 1, "41", "Auvergne - Rhône-Alpes" },
                    { 2, "42", "Bourgogne - Franche-Comté" },
                    { 3, "43", "Bretagne" },
                    { 4, "44", "Centre Val de Loire" },
                    { 5, "45", "Corse" },
                    { 6, "46", "Grand Est" },
                    { 7, "47", "Haut de France" },
                    { 8, "48", "Ile de France" },
                    { 9, "49", "Normandie" },
                    { 10, "50", "Nouvelle Aquitaine" },
                    { 11, "51", "Occitanie" },
                    { 12, "52", "Pays de la Loire" },
                    { 13, "53", "Provence-Alpes-Côte d'Azur" },
                    { 14, "60", "Guadeloupe" },
                    { 15, "61", "Guyane" },
                    { 16, "62", "La Réunion" },
                    { 17, "63", "Martinique" },
                    { 18, "64", "Mayotte" },
                    { 19, "65", "Nouvelle Calédonie" },
                    { 20, "66", "Polynésie" }
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down deletes only by Id, so rows added later under other Ids survive a rollback. The
            // model maps Clubs.ComiteRegionalId with SetNull on delete, so clubs that point at
            // these rows lose their committee link instead of blocking the delete.
            migrationBuilder.DeleteData(
                table: "ComitesRegionaux",
                keyColumn: "Id",
                keyValue: 1);

            migrationBuilder.DeleteData(
                table: "ComitesRegionaux",
                keyColumn: "Id",
                keyValue: 2);

            migrationBuilder.DeleteData(
                table: "ComitesRegionaux",
                keyColumn: "Id",
                keyValue: 3);

            migrationBuilder.DeleteData(
                table: "ComitesRegionaux",
                keyColumn: "Id",
                keyValue: 4);

            migrationBuilder.DeleteData(
                table: "ComitesRegionaux",
                keyColumn: "Id",
                keyValue: 5);

            migrationBuilder.DeleteData(
                table: "ComitesRegionaux",
                keyColumn: "Id",
                keyValue: 6);

            migrationBuilder.DeleteData(
                table: "ComitesRegionaux",
                keyColumn: "Id",
                keyValue: 7);

            migrationBuilder.DeleteData(
                table: "ComitesRegionaux",
                keyColumn: "Id",
                keyValue: 8);

            migrationBuilder.DeleteData(
                table: "ComitesRegionaux",
                keyColumn: "Id",
                keyValue: 9);

            migrationBuilder.DeleteData(
                table: "ComitesRegionaux",
                keyColumn: "Id",
                keyValue: 10);

            migrationBuilder.DeleteData(
                table: "ComitesRegionaux",
                keyColumn: "Id",
                keyValue: 11);

            migrationBuilder.DeleteData(
                table: "ComitesRegionaux",
                keyColumn: "Id",
                keyValue: 12);

            migrationBuilder.DeleteData(
                table: "ComitesRegionaux",
                keyColumn: "Id",
                keyValue: 13);

            migrationBuilder.DeleteData(
                table: "ComitesRegionaux",
                keyColumn: "Id",
                keyValue: 14);

            migrationBuilder.DeleteData(
                table: "ComitesRegionaux",
                keyColumn: "Id",
                keyValue: 15);

            migrationBuilder.DeleteData(
                table: "ComitesRegionaux",
                keyColumn: "Id",
                keyValue: 16);

            migrationBuilder.DeleteData(
                table: "ComitesRegionaux",
                keyColumn: "Id",
                keyValue: 17);

            migrationBuilder.DeleteData(
                table: "ComitesRegionaux",
                keyColumn: "Id",
                keyValue: 18);

            migrationBuilder.DeleteData(
                table: "ComitesRegionaux",
                keyColumn: "Id",
                keyValue: 19);

            // This is the last of the twenty single-row deletes. ComiteRegional has no foreign key
            // to itself in the model, so the order of these deletes does not matter.
            migrationBuilder.DeleteData(
                table: "ComitesRegionaux",
                keyColumn: "Id",
                keyValue: 20);
        }
    }
}
