/*
 * EF Core migration that creates the SQLite table Configuracoes and drops it on rollback, while
 * the partial designer half holds the matching model snapshot for ConexaoConfig. Up runs one
 * CreateTable and Down one DropTable, so applying Down discards every stored row.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace PrinoZo.Migrations
{
    /// <inheritdoc />
    public partial class InitialConfigDb : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only TemaPreferido is NOT NULL, and Id is an autoincrementing integer key named
            // PK_Configuracoes.
            migrationBuilder.CreateTable(
                name: "Configuracoes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Usuario = table.Column<string>(type: "TEXT", nullable: true),
                    Senha = table.Column<string>(type: "TEXT", nullable: true),
                    Banco = table.Column<string>(type: "TEXT", nullable: true),
                    Servidor = table.Column<string>(type: "TEXT", nullable: true),
                    TemaPreferido = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Configuracoes", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Configuracoes");
        }
    }
}
