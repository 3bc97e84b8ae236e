/*
 * Checks three parts of the data layer. The migrations must build the whole EF Core model on SQL
 * Server. Every save made through the repositories must write one LogAlteracoes row per changed
 * entity, stamped with the current Program.Usuario. ConfigDbContext must store the connection, the
 * theme and system settings. The static constructor points XDG_DATA_HOME at a new temporary folder
 * before any test in this class runs. The log test sets the static Program.Usuario and clears it
 * in finally, because that field is shared by every test in the run.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PrinoZo.Data;
using PrinoZo.Data.Repositories.Implementations;
using PrinoZo.Models;
using PrinoZo.Tests.Apoio;

namespace PrinoZo.Tests;

/// <summary>
/// The schema the migrations make on SQL Server, the change log every save writes, and the local
/// settings file.
/// </summary>
public class DadosTests
{
    // ConfigDbContext fixes its file path on first use: a fresh folder for this run.
    static DadosTests() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("prinozo-").FullName);

    [Fact]
    public void Migracoes_criam_todo_o_modelo_no_SqlServer()
    {
        // The connection string only selects the provider; the model is built with MapasDoPrograma
        // in place of the default IModelCustomizer, so the checks below see the model as that
        // customizer shapes it.
        using var contexto = new AppDbContext(new DbContextOptionsBuilder<AppDbContext>()
            .UseSqlServer("Server=.;Database=x")
            .ReplaceService<IModelCustomizer, MapasDoPrograma>()
            .Options);

        // Fails when the model has changed since the last migration's snapshot, so any entity or
        // mapping change needs a new migration to pass.
        Assert.False(contexto.Database.HasPendingModelChanges());
        // With no arguments the script runs from an empty database through the last migration, so
        // it holds every table any migration creates.
        var script = contexto.GetService<IMigrator>().GenerateScript();
        foreach (var entidade in contexto.Model.GetEntityTypes())
        {
            // Every entity type in the model must be created by some migration; a type added to
            // the model but never migrated fails here.
            Assert.Contains($"CREATE TABLE [{entidade.GetTableName()}]", script);
            // No property may end up with the SQL Server column type text.
            Assert.All(entidade.GetProperties(), p => Assert.NotEqual("text", p.GetColumnType()));
        }
    }

    [Fact]
    public async Task Salvar_registra_uma_alteracao_por_entidade_com_seu_nome_e_usuario()
    {
        using var banco = new BancoEmMemoria();
        // Log rows carry this user's Id, so a user must be set before any save.
        Program.Usuario = new Terminal { Nome = "T", IsAdmin = true, Login = "t", Senha = "s", TokenAutenticacao = "k", Salt = "x", Id = Guid.NewGuid() };
        try
        {
            var pessoa = new Pessoa { Nome = "Ana" };
            await new PessoaRepository(banco).AdicionarAsync(pessoa);
            var telefones = new PessoaTelefoneRepository(banco);
            var telefone = new PessoaTelefone { PessoaId = pessoa.Id, Telefone = "1", Pessoa = pessoa };
            await telefones.AdicionarAsync(telefone);
            // The phone screen edits its rows as PessoaTelefoneEditavel.
            await telefones.AtualizarAsync(new PessoaTelefoneEditavel { Id = telefone.Id, PessoaId = pessoa.Id, Telefone = "2", Pessoa = null!, CreatedAt = telefone.CreatedAt });

            using (var contexto = banco.CreateDbContext())
            {
                contexto.Add(new Prenda { Nome = "Boi" });
                await contexto.SaveChangesSemLogsSincronizacaoAsync();
            }

            using var leitura = banco.CreateDbContext();
            // Rows are sorted by DataAlteracao after loading, so the comparison relies on each
            // save stamping a later time than the one before.
            var logs = leitura.LogAlteracoes.AsEnumerable().OrderBy(l => l.DataAlteracao).Select(l => (l.TabelaAlterada, l.Acao, l.RegistroId, l.Usuario)).ToList();
            var usuario = Program.Usuario.Id.ToString();
            // Exactly three rows in this order. The Prenda saved through
            // SaveChangesSemLogsSincronizacaoAsync must add none. The update made with a
            // PessoaTelefoneEditavel must still be logged under PessoaTelefone, as Modified.
            Assert.Equal([("Pessoa", "Added", pessoa.Id.ToString(), usuario), ("PessoaTelefone", "Added", telefone.Id.ToString(), usuario), ("PessoaTelefone", "Modified", telefone.Id.ToString(), usuario)], logs);
        }
        finally
        {
            // Cleared so later tests do not run with a logged-in user.
            Program.Usuario = null!;
        }
    }

    [Fact]
    public async Task ConfigDbContext_guarda_conexao_tema_e_configuracoes_do_sistema()
    {
        // Called before the first context is opened, so the settings store exists in the temporary
        // folder.
        ConfigDbContext.CriarSeNaoExistir();
        using (var db = new ConfigDbContext())
        {
            // Removes earlier connection rows, so the static readers below see only the row added
            // here.
            db.Configuracoes.RemoveRange(db.Configuracoes);
            db.Configuracoes.Add(new ConexaoConfig { Servidor = "srv", Banco = "b", Usuario = "u", Senha = "p", TemaPreferido = "Escuro" });
            db.SaveChanges();
        }

        // The connection string is assembled from the row's fields, with
        // TrustServerCertificate=True appended.
        Assert.Equal("Server=srv;Database=b;User Id=u;Password=p;TrustServerCertificate=True", ConfigDbContext.ObterConnectionStringSQLServer());
        // The stored theme comes back lowercased: "Escuro" gives "escuro".
        Assert.Equal("escuro", ConfigDbContext.ObterTemaPreferido());
        Assert.True(await ConfigDbContext.SalvarConfiguracaoSistema(new Configuracoes { Descricao = "ImpressoraA4", Valor = "A" }));
        // Saving the same Descricao a second time still returns true and replaces the value
        // instead of adding a row, which the single row checked at the end confirms.
        Assert.True(await ConfigDbContext.SalvarConfiguracaoSistema(new Configuracoes { Descricao = "ImpressoraA4", Valor = "B" }));
        Assert.Equal("B", (await ConfigDbContext.ObterConfiguracaoSistema("ImpressoraA4"))?.Valor);
        using var leitura = new ConfigDbContext();
        Assert.Single(leitura.ConfiguracoesSistema);
    }
}
