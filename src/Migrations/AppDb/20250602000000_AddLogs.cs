/*
 * Creates the LogAlteracoes and LogErros tables on SQL Server and drops both on rollback. Apart
 * from the Guid keys and the one DateTime in each table, every column starts as nullable
 * nvarchar(max); AddCaixaSincronizacaoTerminais later makes four LogAlteracoes columns required
 * and drops LogErros.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace PrinoZo.Migrations.AppDb
{
    /// <inheritdoc />
    public partial class AddLogs : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The Guid key has no database default, so every insert must supply its own Id.
            migrationBuilder.CreateTable(
                name: "LogAlteracoes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Acao = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DadosAntes = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DadosDepois = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DataAlteracao = table.Column<DateTime>(type: "datetime2", nullable: false),
                    RegistroId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TabelaAlterada = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Usuario = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LogAlteracoes", x => x.Id);
                });

            // Same layout as LogAlteracoes: a Guid key, one required DateTime and free
            // nvarchar(max) text.
            migrationBuilder.CreateTable(
                name: "LogErros",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    DataErro = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Mensagem = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    StackTrace = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TipoErro = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Usuario = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LogErros", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these tables deletes all logged rows; nothing in Down keeps them.
            migrationBuilder.DropTable(
                name: "LogAlteracoes");

            // Neither table has foreign keys, so the two drops can run in either order.
            migrationBuilder.DropTable(
                name: "LogErros");
        }
    }
}
