#pragma warning disable 1591
using Microsoft.EntityFrameworkCore;

namespace PrinoZo.Migrations.AppDb
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(global::PrinoZo.Data.AppDbContext))]
    [global::Microsoft.EntityFrameworkCore.Migrations.MigrationAttribute("20250609181619_AddDoadoPor")]
    public class AddDoadoPor : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        protected override void Up(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            migrationBuilder.RenameColumn(
                name: "DoacaoDescricao",
                table: "FESTAS_LEILOES",
                newName: "Descricao");

            migrationBuilder.AddColumn<global::System.Guid>(
                name: "DoadoPorId",
                table: "FESTAS_LEILOES",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_FESTAS_LEILOES_DoadoPorId",
                table: "FESTAS_LEILOES",
                column: "DoadoPorId");

            migrationBuilder.AddForeignKey(
                name: "FK_FESTAS_LEILOES_PESSOAS_DoadoPorId",
                table: "FESTAS_LEILOES",
                column: "DoadoPorId",
                principalTable: "PESSOAS",
                principalColumn: "Id");
        }
        protected override void Down(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_FESTAS_LEILOES_PESSOAS_DoadoPorId",
                table: "FESTAS_LEILOES");

            migrationBuilder.DropIndex(
                name: "IX_FESTAS_LEILOES_DoadoPorId",
                table: "FESTAS_LEILOES");

            migrationBuilder.DropColumn(
                name: "DoadoPorId",
                table: "FESTAS_LEILOES");

            migrationBuilder.RenameColumn(
                name: "Descricao",
                table: "FESTAS_LEILOES",
                newName: "DoacaoDescricao");
        }
        protected override void BuildTargetModel(global::Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.5")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            global::Microsoft.EntityFrameworkCore.SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder, 1L, 1);

            modelBuilder.Entity("PrinoZo.Models.ContaReceber", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime?>("DataPgto")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime?>("DeletedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("FestaLeilaoId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("PessoaId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime?>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<decimal>("Valor")
                        .HasColumnType("decimal(10,2)");

                    b.HasKey("Id");

                    b.HasIndex("FestaLeilaoId");

                    b.HasIndex("PessoaId");

                    b.ToTable("CONTAS_RECEBER");
                });

            modelBuilder.Entity("PrinoZo.Models.ContaReceberHistorico", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("ContaReceberId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime?>("DeletedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("FormaPgto")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<global::System.DateTime?>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<decimal>("Valor")
                        .HasColumnType("decimal(10,2)");

                    b.HasKey("Id");

                    b.HasIndex("ContaReceberId");

                    b.ToTable("CONTAS_RECEBER_HISTORICO");
                });

            modelBuilder.Entity("PrinoZo.Models.EntregaGado", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime?>("DeletedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("EnderecoId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime?>("EntregueEm")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("FestaId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Observacoes")
                        .HasMaxLength(500)
                        .HasColumnType("nvarchar(500)");

                    b.Property<global::System.Guid>("PessoaId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("PrecisaEntrega")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime?>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("EnderecoId");

                    b.HasIndex("FestaId");

                    b.HasIndex("PessoaId");

                    b.ToTable("ENTREGAS_GADO");
                });

            modelBuilder.Entity("PrinoZo.Models.Festa", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Cidade")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime>("DataInicio")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime>("DataTermino")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime?>("DeletedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("Local")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    b.Property<string>("Nome")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    b.Property<global::System.DateTime?>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.ToTable("FESTAS");
                });

            modelBuilder.Entity("PrinoZo.Models.FestaLeilao", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("ArrematadorId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime>("Data")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime?>("DeletedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("Descricao")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Destino")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid?>("DoacaoPessoaId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("DoadoPorId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("FestaId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("LeilaoPrincipal")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bit")
                        .HasDefaultValue(false);

                    b.Property<string>("LoteSufixo")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.Property<global::System.Guid>("PrendaSeparadaId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("Releiloada")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bit")
                        .HasDefaultValue(false);

                    b.Property<int>("Sequencia")
                        .HasColumnType("int");

                    b.Property<global::System.DateTime?>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<decimal>("ValorArrematado")
                        .HasColumnType("decimal(10,2)");

                    b.HasKey("Id");

                    b.HasIndex("ArrematadorId");

                    b.HasIndex("DoacaoPessoaId");

                    b.HasIndex("DoadoPorId");

                    b.HasIndex("FestaId");

                    b.HasIndex("PrendaSeparadaId");

                    b.ToTable("FESTAS_LEILOES");
                });

            modelBuilder.Entity("PrinoZo.Models.FestaPrendaSeparada", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime?>("DeletedAt")
                        .HasColumnType("datetime2");

                    b.Property<bool>("Diversos")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bit")
                        .HasDefaultValue(false);

                    b.Property<global::System.Guid>("FestaId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("Leiloada")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bit")
                        .HasDefaultValue(false);

                    b.Property<string>("Lote")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<global::System.Guid>("PrendaId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime?>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("FestaId");

                    b.HasIndex("PrendaId");

                    b.ToTable("FESTAS_PRENDAS_SEPARADAS");
                });

            modelBuilder.Entity("PrinoZo.Models.LogAlteracoes", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Acao")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("DadosAntes")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("DadosDepois")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("DataAlteracao")
                        .HasColumnType("datetime2");

                    b.Property<string>("RegistroId")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("TabelaAlterada")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Usuario")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id");

                    b.ToTable("LogAlteracoes");
                });

            modelBuilder.Entity("PrinoZo.Models.LogErros", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("DataErro")
                        .HasColumnType("datetime2");

                    b.Property<string>("Mensagem")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("StackTrace")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("TipoErro")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Usuario")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id");

                    b.ToTable("LogErros");
                });

            modelBuilder.Entity("PrinoZo.Models.Pessoa", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Apelido")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime?>("DeletedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("Nome")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    b.Property<global::System.DateTime?>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.ToTable("PESSOAS");
                });

            modelBuilder.Entity("PrinoZo.Models.PessoaEndereco", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Cidade")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime?>("DeletedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("Endereco")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    b.Property<string>("Nome")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<global::System.Guid>("PessoaId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime?>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("PessoaId");

                    b.ToTable("PESSOAS_ENDERECOS");
                });

            modelBuilder.Entity("PrinoZo.Models.PessoaTelefone", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime?>("DeletedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("Descricao")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<global::System.Guid>("PessoaId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Telefone")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<global::System.DateTime?>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("PessoaId");

                    b.ToTable("PESSOAS_TELEFONES");
                });

            modelBuilder.Entity("PrinoZo.Models.Prenda", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime?>("DeletedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("Nome")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    b.Property<global::System.DateTime?>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.ToTable("PRENDAS");
                });

            modelBuilder.Entity("PrinoZo.Models.ContaReceber", b =>
                {
                    b.HasOne("PrinoZo.Models.FestaLeilao", "FestaLeilao")
                        .WithMany("ContasReceber")
                        .HasForeignKey("FestaLeilaoId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("PrinoZo.Models.Pessoa", "Pessoa")
                        .WithMany("ContasReceber")
                        .HasForeignKey("PessoaId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("FestaLeilao");

                    b.Navigation("Pessoa");
                });

            modelBuilder.Entity("PrinoZo.Models.ContaReceberHistorico", b =>
                {
                    b.HasOne("PrinoZo.Models.ContaReceber", "ContaReceber")
                        .WithMany("Historico")
                        .HasForeignKey("ContaReceberId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ContaReceber");
                });

            modelBuilder.Entity("PrinoZo.Models.EntregaGado", b =>
                {
                    b.HasOne("PrinoZo.Models.PessoaEndereco", "Endereco")
                        .WithMany("EntregasGado")
                        .HasForeignKey("EnderecoId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("PrinoZo.Models.Festa", "Festa")
                        .WithMany("EntregaGado")
                        .HasForeignKey("FestaId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("PrinoZo.Models.Pessoa", "Pessoa")
                        .WithMany("EntregasGado")
                        .HasForeignKey("PessoaId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Endereco");

                    b.Navigation("Festa");

                    b.Navigation("Pessoa");
                });

            modelBuilder.Entity("PrinoZo.Models.FestaLeilao", b =>
                {
                    b.HasOne("PrinoZo.Models.Pessoa", "Arrematador")
                        .WithMany("Leiloes")
                        .HasForeignKey("ArrematadorId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("PrinoZo.Models.Pessoa", "DoadoPara")
                        .WithMany()
                        .HasForeignKey("DoacaoPessoaId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.NoAction);

                    b.HasOne("PrinoZo.Models.Pessoa", "DoadoPor")
                        .WithMany()
                        .HasForeignKey("DoadoPorId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.NoAction);

                    b.HasOne("PrinoZo.Models.Festa", "Festa")
                        .WithMany("Leiloes")
                        .HasForeignKey("FestaId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("PrinoZo.Models.FestaPrendaSeparada", "Prenda")
                        .WithMany("FestaLeilaos")
                        .HasForeignKey("PrendaSeparadaId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Arrematador");

                    b.Navigation("DoadoPara");

                    b.Navigation("DoadoPor");

                    b.Navigation("Festa");

                    b.Navigation("Prenda");
                });

            modelBuilder.Entity("PrinoZo.Models.FestaPrendaSeparada", b =>
                {
                    b.HasOne("PrinoZo.Models.Festa", "Festa")
                        .WithMany("PrendasSeparadas")
                        .HasForeignKey("FestaId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("PrinoZo.Models.Prenda", "Prenda")
                        .WithMany("PrendasSeparadas")
                        .HasForeignKey("PrendaId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Festa");

                    b.Navigation("Prenda");
                });

            modelBuilder.Entity("PrinoZo.Models.PessoaEndereco", b =>
                {
                    b.HasOne("PrinoZo.Models.Pessoa", "Pessoa")
                        .WithMany("Enderecos")
                        .HasForeignKey("PessoaId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Pessoa");
                });

            modelBuilder.Entity("PrinoZo.Models.PessoaTelefone", b =>
                {
                    b.HasOne("PrinoZo.Models.Pessoa", "Pessoa")
                        .WithMany("Telefones")
                        .HasForeignKey("PessoaId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Pessoa");
                });

            modelBuilder.Entity("PrinoZo.Models.ContaReceber", b =>
                {
                    b.Navigation("Historico");
                });

            modelBuilder.Entity("PrinoZo.Models.Festa", b =>
                {
                    b.Navigation("EntregaGado");

                    b.Navigation("Leiloes");

                    b.Navigation("PrendasSeparadas");
                });

            modelBuilder.Entity("PrinoZo.Models.FestaLeilao", b =>
                {
                    b.Navigation("ContasReceber");
                });

            modelBuilder.Entity("PrinoZo.Models.FestaPrendaSeparada", b =>
                {
                    b.Navigation("FestaLeilaos");
                });

            modelBuilder.Entity("PrinoZo.Models.Pessoa", b =>
                {
                    b.Navigation("ContasReceber");

                    b.Navigation("Enderecos");

                    b.Navigation("EntregasGado");

                    b.Navigation("Leiloes");

                    b.Navigation("Telefones");
                });

            modelBuilder.Entity("PrinoZo.Models.PessoaEndereco", b =>
                {
                    b.Navigation("EntregasGado");
                });

            modelBuilder.Entity("PrinoZo.Models.Prenda", b =>
                {
                    b.Navigation("PrendasSeparadas");
                });
#pragma warning restore 612, 618
        }
    }
}
