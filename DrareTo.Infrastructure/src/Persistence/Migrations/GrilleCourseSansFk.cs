/*
 * Drops the database link between Courses.GrilleDePrixId and GrillesDePrix, so the column stays a
 * plain nullable integer that no constraint checks. Down restores that link.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DrareTo.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class GrilleCourseSansFk : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The foreign key is removed before the index that backs it.
            migrationBuilder.DropForeignKey(
                name: "FK_Courses_GrillesDePrix_GrilleDePrixId",
                table: "Courses");

            migrationBuilder.DropIndex(
                name: "IX_Courses_GrilleDePrixId",
                table: "Courses");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down rebuilds in the reverse order: the index first, then the key.
            migrationBuilder.CreateIndex(
                name: "IX_Courses_GrilleDePrixId",
                table: "Courses",
                column: "GrilleDePrixId");

            // With SetNull, deleting a grid clears GrilleDePrixId on its courses instead of
            // blocking the delete.
            migrationBuilder.AddForeignKey(
                name: "FK_Courses_GrillesDePrix_GrilleDePrixId",
                table: "Courses",
                column: "GrilleDePrixId",
                principalTable: "GrillesDePrix",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);
        }
    }
}
