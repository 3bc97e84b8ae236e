/*
 * Creates and drops the ConfiguracoesSistema table for SQLite, as its INTEGER and TEXT types and
 * the Sqlite autoincrement annotation show, unlike the SQL Server migrations under AppDb. Each row
 * pairs a required Descricao with a required Valor, both text.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace PrinoZo.Migrations
{
    /// <inheritdoc />
    public partial class AddConfiguracoesSistema : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "ConfiguracoesSistema",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Descricao = table.Column<string>(type: "TEXT", nullable: false),
                    Valor = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Id is the key, and SQLite fills it on insert because of the autoincrement
                    // annotation.
                    table.PrimaryKey("PK_ConfiguracoesSistema", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes every stored setting.
            migrationBuilder.DropTable(
                name: "ConfiguracoesSistema");
        }
    }
}
