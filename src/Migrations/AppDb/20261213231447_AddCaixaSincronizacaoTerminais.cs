/*
 * Moves the SQL Server schema forward for deliveries tied to auctions, cash registers, terminal
 * sync and creator tracking, and Down reverses it step by step. Up re-points ENTREGAS_GADO from
 * addresses to FESTAS_LEILOES by renaming its key column, adds CreatedBy to ten existing tables
 * along with other columns, makes four LogAlteracoes columns required and drops LogErros. It
 * creates FESTAS_CAIXA, CONTROLE_SINCRONIZACAO, Terminais and UsuarioLogado, swaps single-column
 * indexes for composite ones, and adds its foreign keys last, once their tables and columns exist.
 * Down rebuilds what Up removed, but values lost with dropped tables and columns never return.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace PrinoZo.Migrations.AppDb
{
    /// <inheritdoc />
    public partial class AddCaixaSincronizacaoTerminais : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This key binds EnderecoId to PESSOAS_ENDERECOS and must go before the rename below;
            // a renamed column keeps its constraints, so without this drop FestaLeilaoId would
            // still be checked against addresses.
            migrationBuilder.DropForeignKey(
                name: "FK_ENTREGAS_GADO_PESSOAS_ENDERECOS_EnderecoId",
                table: "ENTREGAS_GADO");

            // Deletes LogErros with every row in it; Down recreates the table, but the rows are
            // gone.
            migrationBuilder.DropTable(
                name: "LogErros");

            // This index and the three after it cover one column each; Up makes each of those
            // columns the first key of a composite index further down, so lookups on that column
            // alone can still seek.
            migrationBuilder.DropIndex(
                name: "IX_FESTAS_LEILOES_FestaId",
                table: "FESTAS_LEILOES");

            migrationBuilder.DropIndex(
                name: "IX_CONTAS_RECEBER_HISTORICO_ContaReceberId",
                table: "CONTAS_RECEBER_HISTORICO");

            // FestaLeilaoId comes back leading a three-column index with DeletedAt and CreatedAt.
            migrationBuilder.DropIndex(
                name: "IX_CONTAS_RECEBER_FestaLeilaoId",
                table: "CONTAS_RECEBER");

            // PessoaId comes back leading a four-column index followed by DeletedAt, DataPgto and
            // CreatedAt.
            migrationBuilder.DropIndex(
                name: "IX_CONTAS_RECEBER_PessoaId",
                table: "CONTAS_RECEBER");

            // Removes EntregueEm together with its stored values.
            migrationBuilder.DropColumn(
                name: "EntregueEm",
                table: "ENTREGAS_GADO");

            // PrecisaEntrega and its values go the same way.
            migrationBuilder.DropColumn(
                name: "PrecisaEntrega",
                table: "ENTREGAS_GADO");

            // Only the name changes: each row keeps its Guid, so a value that was an address id is
            // now read as a FestaLeilaoId, and the foreign key added at the end checks it against
            // FESTAS_LEILOES.
            migrationBuilder.RenameColumn(
                name: "EnderecoId",
                table: "ENTREGAS_GADO",
                newName: "FestaLeilaoId");

            // Renaming keeps the existing index and gives it EF Core's IX_Table_Column name for
            // the new column, so no rebuild is needed.
            migrationBuilder.RenameIndex(
                name: "IX_ENTREGAS_GADO_EnderecoId",
                table: "ENTREGAS_GADO",
                newName: "IX_ENTREGAS_GADO_FestaLeilaoId");

            // CreatedBy is added as a required uniqueidentifier to PRENDAS and to nine more
            // existing tables below; because the column allows no null, rows already present take
            // the defaultValue written here.
            migrationBuilder.AddColumn<Guid>(
                name: "CreatedBy",
                table: "PRENDAS",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // Tipo is a nullable int with no default, so existing PRENDAS rows hold null.
            migrationBuilder.AddColumn<int>(
                name: "Tipo",
                table: "PRENDAS",
                type: "int",
                nullable: true);

            // Same required CreatedBy, now on PESSOAS_TELEFONES; existing phones take the
            // defaultValue.
            migrationBuilder.AddColumn<Guid>(
                name: "CreatedBy",
                table: "PESSOAS_TELEFONES",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // And on PESSOAS_ENDERECOS, filled the same way.
            migrationBuilder.AddColumn<Guid>(
                name: "CreatedBy",
                table: "PESSOAS_ENDERECOS",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // CPF_CNPJ is optional and has no length cap, so existing people hold null in it.
            migrationBuilder.AddColumn<string>(
                name: "CPF_CNPJ",
                table: "PESSOAS",
                type: "nvarchar(max)",
                nullable: true);

            // PESSOAS gets the required CreatedBy too.
            migrationBuilder.AddColumn<Guid>(
                name: "CreatedBy",
                table: "PESSOAS",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // This and the next three calls make TabelaAlterada, RegistroId, DadosDepois and Acao
            // non-null with a column default for inserts that omit them; DadosAntes and Usuario
            // stay nullable as AddLogs created them.
            migrationBuilder.AlterColumn<string>(
                name: "TabelaAlterada",
                table: "LogAlteracoes",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "",
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);

            // RegistroId stays nvarchar(max) text; only its nullability changes.
            migrationBuilder.AlterColumn<string>(
                name: "RegistroId",
                table: "LogAlteracoes",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "",
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);

            migrationBuilder.AlterColumn<string>(
                name: "DadosDepois",
                table: "LogAlteracoes",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "",
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);

            migrationBuilder.AlterColumn<string>(
                name: "Acao",
                table: "LogAlteracoes",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "",
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);

            // FESTAS_PRENDAS_SEPARADAS gets a required CreatedBy, filled like the others.
            migrationBuilder.AddColumn<Guid>(
                name: "CreatedBy",
                table: "FESTAS_PRENDAS_SEPARADAS",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // decimal(10,2) keeps ten digits, two after the point, so the largest value is
            // 99999999.99; the type matches FestaPrendaSeparadaMap, and since the column is
            // nullable, existing rows hold null.
            migrationBuilder.AddColumn<decimal>(
                name: "ValorPausado",
                table: "FESTAS_PRENDAS_SEPARADAS",
                type: "decimal(10,2)",
                nullable: true);

            // FESTAS_LEILOES gets CreatedBy here, which the composite indexes created below
            // include.
            migrationBuilder.AddColumn<Guid>(
                name: "CreatedBy",
                table: "FESTAS_LEILOES",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // FESTAS gets CreatedBy and, next, three columns of its own.
            migrationBuilder.AddColumn<Guid>(
                name: "CreatedBy",
                table: "FESTAS",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // Logotipo holds raw bytes in the row as nullable varbinary(max), so existing festas
            // have none.
            migrationBuilder.AddColumn<byte[]>(
                name: "Logotipo",
                table: "FESTAS",
                type: "varbinary(max)",
                nullable: true);

            // ResponsavelPromossoria is required and capped at 255 characters; rows already
            // present take the defaultValue because no null is allowed.
            migrationBuilder.AddColumn<string>(
                name: "ResponsavelPromossoria",
                table: "FESTAS",
                type: "nvarchar(255)",
                maxLength: 255,
                nullable: false,
                defaultValue: "");

            // VencimentoPromossoria is a required DateTime, so existing festas receive
            // DateTime.MinValue from the defaultValue.
            migrationBuilder.AddColumn<DateTime>(
                name: "VencimentoPromossoria",
                table: "FESTAS",
                type: "datetime2",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // ENTREGAS_GADO gets the required CreatedBy as well.
            migrationBuilder.AddColumn<Guid>(
                name: "CreatedBy",
                table: "ENTREGAS_GADO",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // Endereco keeps the delivery address as text of up to 255 characters, in line with
            // PessoaEnderecoMap ignoring EntregasGado; existing deliveries hold null.
            migrationBuilder.AddColumn<string>(
                name: "Endereco",
                table: "ENTREGAS_GADO",
                type: "nvarchar(255)",
                maxLength: 255,
                nullable: true);

            // CONTAS_RECEBER_HISTORICO gets CreatedBy, which leads one of its new indexes.
            migrationBuilder.AddColumn<Guid>(
                name: "CreatedBy",
                table: "CONTAS_RECEBER_HISTORICO",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // FestaCaixaId is nullable, so existing history rows keep null; its foreign key waits
            // until FESTAS_CAIXA exists, near the end of Up.
            migrationBuilder.AddColumn<Guid>(
                name: "FestaCaixaId",
                table: "CONTAS_RECEBER_HISTORICO",
                type: "uniqueidentifier",
                nullable: true);

            // Acrescimo and Desconto are required decimal(10,2) defaulting to 0, so every account
            // already stored starts with 0 in both.
            migrationBuilder.AddColumn<decimal>(
                name: "Acrescimo",
                table: "CONTAS_RECEBER",
                type: "decimal(10,2)",
                nullable: false,
                defaultValue: 0m);

            // CONTAS_RECEBER gets CreatedBy, which one of its composite indexes below includes.
            migrationBuilder.AddColumn<Guid>(
                name: "CreatedBy",
                table: "CONTAS_RECEBER",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // Desconto mirrors Acrescimo: same type, same default.
            migrationBuilder.AddColumn<decimal>(
                name: "Desconto",
                table: "CONTAS_RECEBER",
                type: "decimal(10,2)",
                nullable: false,
                defaultValue: 0m);

            // Observacao is optional text with no length cap.
            migrationBuilder.AddColumn<string>(
                name: "Observacao",
                table: "CONTAS_RECEBER",
                type: "nvarchar(max)",
                nullable: true);

            // Vencimento is a required DateTime; existing accounts receive DateTime.MinValue from
            // the defaultValue.
            migrationBuilder.AddColumn<DateTime>(
                name: "Vencimento",
                table: "CONTAS_RECEBER",
                type: "datetime2",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // TerminalId carries no foreign key, so the database does not check it against
            // Terminais.
            migrationBuilder.CreateTable(
                name: "CONTROLE_SINCRONIZACAO",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    TerminalId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    UltimaDataUpload = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UltimaDataDownload = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // Only Id is the key, so a terminal may have many rows here; the index on
                    // TerminalId and UltimaDataUpload below orders them.
                    table.PrimaryKey("PK_CONTROLE_SINCRONIZACAO", x => x.Id);
                });

            // Each caixa belongs to one festa through FestaId; ValorAbertura is a required
            // decimal(10,2) and Fechamento a nullable DateTime.
            migrationBuilder.CreateTable(
                name: "FESTAS_CAIXA",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    FestaId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ValorAbertura = table.Column<decimal>(type: "decimal(10,2)", nullable: false),
                    Fechamento = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CreatedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DeletedAt = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FESTAS_CAIXA", x => x.Id);
                    // Restrict refuses to delete a FESTAS row while any caixa still references it.
                    table.ForeignKey(
                        name: "FK_FESTAS_CAIXA_FESTAS_FestaId",
                        column: x => x.FestaId,
                        principalTable: "FESTAS",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Every text column is required nvarchar(max) and Admin is a bit flag; this migration
            // indexes only Id.
            migrationBuilder.CreateTable(
                name: "Terminais",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Nome = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Admin = table.Column<bool>(type: "bit", nullable: false),
                    Usuario = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Senha = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    TokenAutenticacao = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Salt = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DeletedAt = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Terminais", x => x.Id);
                });

            // The identity column has seed 1 and step 1, so the first row gets Id 1 and the next
            // 2; each row stores one required Json text.
            migrationBuilder.CreateTable(
                name: "UsuarioLogado",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Json = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    // Only the key is declared, so nothing in this schema limits UsuarioLogado to
                    // a single row.
                    table.PrimaryKey("PK_UsuarioLogado", x => x.Id);
                });

            // A composite index is read left to right: this one serves filters on DeletedAt that
            // then order or range by CreatedAt, but not a query on CreatedAt alone.
            migrationBuilder.CreateIndex(
                name: "IX_FESTAS_LEILOES_DeletedAt_CreatedAt",
                table: "FESTAS_LEILOES",
                columns: new[] { "DeletedAt", "CreatedAt" });

            // CreatedBy sits between the two, for queries fixing DeletedAt and CreatedBy and then
            // ordering by CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_FESTAS_LEILOES_DeletedAt_CreatedBy_CreatedAt",
                table: "FESTAS_LEILOES",
                columns: new[] { "DeletedAt", "CreatedBy", "CreatedAt" });

            // Leads with FestaId in place of the dropped IX_FESTAS_LEILOES_FestaId; a query fixing
            // FestaId, DeletedAt and LeilaoPrincipal seeks on those three and reads the other
            // three in key order.
            migrationBuilder.CreateIndex(
                name: "IX_FESTAS_LEILOES_FestaId_DeletedAt_LeilaoPrincipal_Releiloada_CreatedBy_CreatedAt",
                table: "FESTAS_LEILOES",
                columns: new[] { "FestaId", "DeletedAt", "LeilaoPrincipal", "Releiloada", "CreatedBy", "CreatedAt" });

            // Replaces the single ContaReceberId index, so one account's rows can be sought
            // together with their DeletedAt value.
            migrationBuilder.CreateIndex(
                name: "IX_CONTAS_RECEBER_HISTORICO_ContaReceberId_DeletedAt",
                table: "CONTAS_RECEBER_HISTORICO",
                columns: new[] { "ContaReceberId", "DeletedAt" });

            // Puts CreatedBy first, unlike the FESTAS_LEILOES indexes above that start with
            // DeletedAt.
            migrationBuilder.CreateIndex(
                name: "IX_CONTAS_RECEBER_HISTORICO_CreatedBy_DeletedAt_CreatedAt",
                table: "CONTAS_RECEBER_HISTORICO",
                columns: new[] { "CreatedBy", "DeletedAt", "CreatedAt" });

            // Leads with the new FestaCaixaId, which also backs the foreign key added below;
            // within a caixa, rows sit ordered by DeletedAt and then FormaPgto.
            migrationBuilder.CreateIndex(
                name: "IX_CONTAS_RECEBER_HISTORICO_FestaCaixaId_DeletedAt_FormaPgto",
                table: "CONTAS_RECEBER_HISTORICO",
                columns: new[] { "FestaCaixaId", "DeletedAt", "FormaPgto" });

            // DataPgto follows DeletedAt, so a filter on both can seek before CreatedAt orders the
            // result.
            migrationBuilder.CreateIndex(
                name: "IX_CONTAS_RECEBER_DeletedAt_DataPgto_CreatedAt",
                table: "CONTAS_RECEBER",
                columns: new[] { "DeletedAt", "DataPgto", "CreatedAt" });

            // Same columns with CreatedBy inserted before CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_CONTAS_RECEBER_DeletedAt_DataPgto_CreatedBy_CreatedAt",
                table: "CONTAS_RECEBER",
                columns: new[] { "DeletedAt", "DataPgto", "CreatedBy", "CreatedAt" });

            // Takes over from the dropped FestaLeilaoId index.
            migrationBuilder.CreateIndex(
                name: "IX_CONTAS_RECEBER_FestaLeilaoId_DeletedAt_CreatedAt",
                table: "CONTAS_RECEBER",
                columns: new[] { "FestaLeilaoId", "DeletedAt", "CreatedAt" });

            // Takes over from the dropped PessoaId index, adding DeletedAt, DataPgto and
            // CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_CONTAS_RECEBER_PessoaId_DeletedAt_DataPgto_CreatedAt",
                table: "CONTAS_RECEBER",
                columns: new[] { "PessoaId", "DeletedAt", "DataPgto", "CreatedAt" });

            // Keeps each terminal's rows ordered by UltimaDataUpload, so the last upload for a
            // TerminalId sits at the end of its range.
            migrationBuilder.CreateIndex(
                name: "IX_CONTROLE_SINCRONIZACAO_TerminalId_UltimaDataUpload",
                table: "CONTROLE_SINCRONIZACAO",
                columns: new[] { "TerminalId", "UltimaDataUpload" });

            // Indexes the foreign key column, so finding a festa's caixas and enforcing the
            // Restrict rule need not scan FESTAS_CAIXA.
            migrationBuilder.CreateIndex(
                name: "IX_FESTAS_CAIXA_FestaId",
                table: "FESTAS_CAIXA",
                column: "FestaId");

            // No onDelete is given, so the default no-action rule applies: deleting a FESTAS_CAIXA
            // row that history rows still reference is refused.
            migrationBuilder.AddForeignKey(
                name: "FK_CONTAS_RECEBER_HISTORICO_FESTAS_CAIXA_FestaCaixaId",
                table: "CONTAS_RECEBER_HISTORICO",
                column: "FestaCaixaId",
                principalTable: "FESTAS_CAIXA",
                principalColumn: "Id");

            // Added last, after the rename; SQL Server checks existing rows when the key is
            // created, so each non-null FestaLeilaoId must match a FESTAS_LEILOES Id or this step
            // fails.
            migrationBuilder.AddForeignKey(
                name: "FK_ENTREGAS_GADO_FESTAS_LEILOES_FestaLeilaoId",
                table: "ENTREGAS_GADO",
                column: "FestaLeilaoId",
                principalTable: "FESTAS_LEILOES",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Both foreign keys go first: FESTAS_CAIXA cannot be dropped while a key references
            // it, and the FestaLeilaoId key must be gone before that column is renamed back.
            migrationBuilder.DropForeignKey(
                name: "FK_CONTAS_RECEBER_HISTORICO_FESTAS_CAIXA_FestaCaixaId",
                table: "CONTAS_RECEBER_HISTORICO");

            migrationBuilder.DropForeignKey(
                name: "FK_ENTREGAS_GADO_FESTAS_LEILOES_FestaLeilaoId",
                table: "ENTREGAS_GADO");

            // This and the next three drops delete the new tables with all their rows.
            migrationBuilder.DropTable(
                name: "CONTROLE_SINCRONIZACAO");

            migrationBuilder.DropTable(
                name: "FESTAS_CAIXA");

            migrationBuilder.DropTable(
                name: "Terminais");

            migrationBuilder.DropTable(
                name: "UsuarioLogado");

            // Composite indexes are dropped before the columns they contain, such as CreatedBy and
            // FestaCaixaId below, because SQL Server refuses to drop a column an index still uses.
            migrationBuilder.DropIndex(
                name: "IX_FESTAS_LEILOES_DeletedAt_CreatedAt",
                table: "FESTAS_LEILOES");

            migrationBuilder.DropIndex(
                name: "IX_FESTAS_LEILOES_DeletedAt_CreatedBy_CreatedAt",
                table: "FESTAS_LEILOES");

            migrationBuilder.DropIndex(
                name: "IX_FESTAS_LEILOES_FestaId_DeletedAt_LeilaoPrincipal_Releiloada_CreatedBy_CreatedAt",
                table: "FESTAS_LEILOES");

            migrationBuilder.DropIndex(
                name: "IX_CONTAS_RECEBER_HISTORICO_ContaReceberId_DeletedAt",
                table: "CONTAS_RECEBER_HISTORICO");

            migrationBuilder.DropIndex(
                name: "IX_CONTAS_RECEBER_HISTORICO_CreatedBy_DeletedAt_CreatedAt",
                table: "CONTAS_RECEBER_HISTORICO");

            migrationBuilder.DropIndex(
                name: "IX_CONTAS_RECEBER_HISTORICO_FestaCaixaId_DeletedAt_FormaPgto",
                table: "CONTAS_RECEBER_HISTORICO");

            migrationBuilder.DropIndex(
                name: "IX_CONTAS_RECEBER_DeletedAt_DataPgto_CreatedAt",
                table: "CONTAS_RECEBER");

            migrationBuilder.DropIndex(
                name: "IX_CONTAS_RECEBER_DeletedAt_DataPgto_CreatedBy_CreatedAt",
                table: "CONTAS_RECEBER");

            migrationBuilder.DropIndex(
                name: "IX_CONTAS_RECEBER_FestaLeilaoId_DeletedAt_CreatedAt",
                table: "CONTAS_RECEBER");

            migrationBuilder.DropIndex(
                name: "IX_CONTAS_RECEBER_PessoaId_DeletedAt_DataPgto_CreatedAt",
                table: "CONTAS_RECEBER");

            // Each DropColumn from here on discards the values its column collected; nothing
            // copies them elsewhere.
            migrationBuilder.DropColumn(
                name: "CreatedBy",
                table: "PRENDAS");

            migrationBuilder.DropColumn(
                name: "Tipo",
                table: "PRENDAS");

            migrationBuilder.DropColumn(
                name: "CreatedBy",
                table: "PESSOAS_TELEFONES");

            migrationBuilder.DropColumn(
                name: "CreatedBy",
                table: "PESSOAS_ENDERECOS");

            migrationBuilder.DropColumn(
                name: "CPF_CNPJ",
                table: "PESSOAS");

            migrationBuilder.DropColumn(
                name: "CreatedBy",
                table: "PESSOAS");

            migrationBuilder.DropColumn(
                name: "CreatedBy",
                table: "FESTAS_PRENDAS_SEPARADAS");

            migrationBuilder.DropColumn(
                name: "ValorPausado",
                table: "FESTAS_PRENDAS_SEPARADAS");

            migrationBuilder.DropColumn(
                name: "CreatedBy",
                table: "FESTAS_LEILOES");

            migrationBuilder.DropColumn(
                name: "CreatedBy",
                table: "FESTAS");

            migrationBuilder.DropColumn(
                name: "Logotipo",
                table: "FESTAS");

            migrationBuilder.DropColumn(
                name: "ResponsavelPromossoria",
                table: "FESTAS");

            migrationBuilder.DropColumn(
                name: "VencimentoPromossoria",
                table: "FESTAS");

            migrationBuilder.DropColumn(
                name: "CreatedBy",
                table: "ENTREGAS_GADO");

            migrationBuilder.DropColumn(
                name: "Endereco",
                table: "ENTREGAS_GADO");

            migrationBuilder.DropColumn(
                name: "CreatedBy",
                table: "CONTAS_RECEBER_HISTORICO");

            migrationBuilder.DropColumn(
                name: "FestaCaixaId",
                table: "CONTAS_RECEBER_HISTORICO");

            migrationBuilder.DropColumn(
                name: "Acrescimo",
                table: "CONTAS_RECEBER");

            migrationBuilder.DropColumn(
                name: "CreatedBy",
                table: "CONTAS_RECEBER");

            migrationBuilder.DropColumn(
                name: "Desconto",
                table: "CONTAS_RECEBER");

            migrationBuilder.DropColumn(
                name: "Observacao",
                table: "CONTAS_RECEBER");

            migrationBuilder.DropColumn(
                name: "Vencimento",
                table: "CONTAS_RECEBER");

            // The Guids stay as they are while the name returns to EnderecoId, so the column then
            // holds whatever ids were written as FestaLeilaoId.
            migrationBuilder.RenameColumn(
                name: "FestaLeilaoId",
                table: "ENTREGAS_GADO",
                newName: "EnderecoId");

            // The index follows the column back to its old name.
            migrationBuilder.RenameIndex(
                name: "IX_ENTREGAS_GADO_FestaLeilaoId",
                table: "ENTREGAS_GADO",
                newName: "IX_ENTREGAS_GADO_EnderecoId");

            // This and the next three calls make the columns nullable again; stored values are
            // left untouched.
            migrationBuilder.AlterColumn<string>(
                name: "TabelaAlterada",
                table: "LogAlteracoes",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)");

            migrationBuilder.AlterColumn<string>(
                name: "RegistroId",
                table: "LogAlteracoes",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)");

            migrationBuilder.AlterColumn<string>(
                name: "DadosDepois",
                table: "LogAlteracoes",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)");

            migrationBuilder.AlterColumn<string>(
                name: "Acao",
                table: "LogAlteracoes",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)");

            // EntregueEm returns nullable, so every row holds null.
            migrationBuilder.AddColumn<DateTime>(
                name: "EntregueEm",
                table: "ENTREGAS_GADO",
                type: "datetime2",
                nullable: true);

            // PrecisaEntrega returns required, so every row receives DateTime.MinValue from the
            // defaultValue.
            migrationBuilder.AddColumn<DateTime>(
                name: "PrecisaEntrega",
                table: "ENTREGAS_GADO",
                type: "datetime2",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // LogErros is recreated with the layout AddLogs gave it, but empty.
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

            // The single-column indexes return only after the composite ones are dropped,
            // restoring the set Up started from.
            migrationBuilder.CreateIndex(
                name: "IX_FESTAS_LEILOES_FestaId",
                table: "FESTAS_LEILOES",
                column: "FestaId");

            migrationBuilder.CreateIndex(
                name: "IX_CONTAS_RECEBER_HISTORICO_ContaReceberId",
                table: "CONTAS_RECEBER_HISTORICO",
                column: "ContaReceberId");

            migrationBuilder.CreateIndex(
                name: "IX_CONTAS_RECEBER_FestaLeilaoId",
                table: "CONTAS_RECEBER",
                column: "FestaLeilaoId");

            migrationBuilder.CreateIndex(
                name: "IX_CONTAS_RECEBER_PessoaId",
                table: "CONTAS_RECEBER",
                column: "PessoaId");

            // Added last: SQL Server checks every existing row when the key is created, so each
            // non-null EnderecoId must match a PESSOAS_ENDERECOS Id for this step to succeed.
            migrationBuilder.AddForeignKey(
                name: "FK_ENTREGAS_GADO_PESSOAS_ENDERECOS_EnderecoId",
                table: "ENTREGAS_GADO",
                column: "EnderecoId",
                principalTable: "PESSOAS_ENDERECOS",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
