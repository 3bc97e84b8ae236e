/*
 * Runs the registration screens' add, edit, search and delete steps against the repositories,
 * using the same filter lambdas their view models pass, over a new in-memory SQLite database for
 * each test instance. The constructor sets the static Program.Usuario and Dispose clears it and
 * closes the database. Because that user is static state, these tests rely on the assembly-wide
 * switch that turns off parallel test runs, which is set in BancoEmMemoria's file. Each test adds
 * rows, reads them back through a filtered first page of up to 50 rows, changes or removes them,
 * and checks the listing again.
 */
using Microsoft.EntityFrameworkCore;
using PrinoZo.Data.Repositories.Implementations;
using PrinoZo.Models;
using PrinoZo.Tests.Apoio;

namespace PrinoZo.Tests;

/// <summary>
/// The registration screens' jobs, through the repositories they call with the filters their view
/// models pass (the screens themselves cannot run here).
/// </summary>
public class CadastrosTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance of the class for each test, so every test starts with its own
    /// empty schema.
    /// </summary>
    private readonly BancoEmMemoria _banco = new();
    /// <summary>
    /// The festival test filters on CreatedBy equal to this Id, so it expects rows added while this
    /// user is set to be stamped with it.
    /// </summary>
    private static readonly Terminal Usuario = new() { Id = Guid.NewGuid(), Nome = "t", IsAdmin = false, Login = "t", Senha = "s", TokenAutenticacao = "x", Salt = "s" };

    /// <summary>
    /// This must run before any repository call, because it sets the user the festival test's
    /// filter compares against.
    /// </summary>
    public CadastrosTests() => Program.Usuario = Usuario;

    public void Dispose()
    {
        Program.Usuario = null;
        _banco.Dispose();
    }

    /// <summary>PessoaListaViewModel.Buscar's query; also how the pickers find the person.</summary>
    private async Task<List<Pessoa>> BuscarPessoas(string nome)
    {
        // This asks for page 1 of 50 rows and ignores the tuple's second element. The % on both
        // sides lets LIKE match anywhere in the name or nickname, so "Silva" matches "Maria da
        // Silva".
        var (itens, _) = await new PessoaRepository(_banco).ListarTodosAsync(1, 50, query =>
        {
            var filtro = $"%{nome}%";
            query = query.Where(p => EF.Functions.Like(p.Nome, filtro) || EF.Functions.Like(p.Apelido, filtro));
            return query.OrderBy(p => p.Nome);
        });
        return itens.ToList();
    }

    private async Task<Pessoa> NovaPessoa(string nome)
    {
        await new PessoaRepository(_banco).AdicionarAsync(new Pessoa { Id = Guid.NewGuid(), Nome = nome, Apelido = "", CPF_CNPJ = "" });
        // The person is read back through the search, so the returned object is the stored row.
        // Single throws if another name contains this one: NovaPessoa("Ana") would fail if
        // "Mariana" were already stored.
        return (await BuscarPessoas(nome)).Single();
    }

    [Fact]
    public async Task Pessoa_cadastrada_aparece_na_busca_e_some_ao_ser_excluida()
    {
        var pessoa = await NovaPessoa("Maria da Silva");
        Assert.Equal("Maria da Silva", Assert.Single(await BuscarPessoas("Silva")).Nome);

        pessoa.Apelido = "Mariazinha";
        await new PessoaRepository(_banco).AtualizarAsync(pessoa);
        // "zinha" occurs only in the new nickname "Mariazinha", so this match shows the update was
        // saved through the nickname branch of the filter.
        Assert.Single(await BuscarPessoas("zinha"));

        await new PessoaRepository(_banco).RemoverAsync(pessoa.Id);
        Assert.Empty(await BuscarPessoas("Silva"));
    }

    [Fact]
    public async Task Primeiro_telefone_de_pessoa_nova_aparece_editado_e_some_ao_ser_excluido()
    {
        var pessoa = await NovaPessoa("João");
        var repositorio = new PessoaTelefoneRepository(_banco);
        // PessoaTelefonesViewModel.BuscarTelefones' query.
        async Task<List<PessoaTelefone>> Listar() => (await repositorio.ListarTodosAsync(1, 50, query =>
        {
            query = query.Where(p => p.PessoaId == pessoa.Id);
            return query.OrderBy(p => p.Descricao);
        })).Items.ToList();

        Assert.Empty(await Listar());
        await repositorio.AdicionarAsync(new PessoaTelefone { Id = Guid.NewGuid(), PessoaId = pessoa.Id, Descricao = "Casa", Telefone = "(11) 98765-4321", Pessoa = pessoa });
        var lido = Assert.Single(await Listar());

        // The row edited in place is a PessoaTelefoneEditavel.
        await repositorio.AtualizarAsync(new PessoaTelefoneEditavel { Id = lido.Id, PessoaId = pessoa.Id, Telefone = "(11) 91111-2222", Descricao = "Celular", Pessoa = null!, CreatedAt = lido.CreatedAt, CreatedBy = lido.CreatedBy });
        // Single shows the update replaced the row instead of adding a second one.
        Assert.Equal("(11) 91111-2222", Assert.Single(await Listar()).Telefone);

        await repositorio.RemoverAsync(lido.Id);
        Assert.Empty(await Listar());
    }

    [Fact]
    public async Task Endereco_adicionado_editado_e_excluido()
    {
        var pessoa = await NovaPessoa("Ana");
        var repositorio = new PessoaEnderecoRepository(_banco);
        // PessoaEnderecosViewModel.BuscarEnderecos' query.
        async Task<List<PessoaEndereco>> Listar() => (await repositorio.ListarTodosAsync(1, 50, query =>
        {
            query = query.Where(p => p.PessoaId == pessoa.Id);
            return query.OrderBy(p => p.Nome);
        })).Items.ToList();

        await repositorio.AdicionarAsync(new PessoaEndereco { Id = Guid.NewGuid(), PessoaId = pessoa.Id, Nome = "Sítio", Endereco = "Estrada 1", Cidade = "Jaú", Pessoa = pessoa });
        var lido = Assert.Single(await Listar());

        // As with the phone, the audit fields are copied from the row that was read so the new
        // object does not carry default values.
        await repositorio.AtualizarAsync(new PessoaEnderecoEditavel { Id = lido.Id, PessoaId = pessoa.Id, Nome = "Sítio", Endereco = "Estrada 2", Cidade = "Jaú", Pessoa = null!, CreatedAt = lido.CreatedAt, CreatedBy = lido.CreatedBy });
        Assert.Equal("Estrada 2", Assert.Single(await Listar()).Endereco);

        await repositorio.RemoverAsync(lido.Id);
        Assert.Empty(await Listar());
    }

    /// <summary>PrendaListaViewModel.Buscar's query; the set-aside lots' picker passes Principal.</summary>
    private async Task<List<Prenda>> BuscarPrendas(string nome, TipoPrenda? tipo)
    {
        var (itens, _) = await new PrendaRepository(_banco).ListarTodosAsync(1, 50, query =>
        {
            // A blank name adds no name filter, and a null type adds no type filter. Blank text
            // with Principal therefore lists every Principal prize.
            if (!string.IsNullOrWhiteSpace(nome))
            {
                string filtro = $"%{nome}%";
                query = query.Where(p => EF.Functions.Like(p.Nome, filtro));
            }
            if (tipo.HasValue)
                query = query.Where(p => p.Tipo == tipo.Value);
            return query.OrderBy(p => p.Nome);
        });
        return itens.ToList();
    }

    [Fact]
    public async Task Prenda_encontrada_pelo_tipo_e_some_ao_ser_excluida()
    {
        var repositorio = new PrendaRepository(_banco);
        var boi = new Prenda { Id = Guid.NewGuid(), Nome = "Boi", Tipo = TipoPrenda.Principal };
        await repositorio.AdicionarAsync(boi);
        await repositorio.AdicionarAsync(new Prenda { Id = Guid.NewGuid(), Nome = "Bolo", Tipo = TipoPrenda.Diversos });

        Assert.Equal("Boi", Assert.Single(await BuscarPrendas("", TipoPrenda.Principal)).Nome);
        // "Bo" matches both "Boi" and "Bolo", and the Diversos type narrows the result to "Bolo".
        // The blank-name search above returns only "Boi".
        Assert.Equal("Bolo", Assert.Single(await BuscarPrendas("Bo", TipoPrenda.Diversos)).Nome);

        await repositorio.RemoverAsync(boi.Id);
        Assert.Empty(await BuscarPrendas("", TipoPrenda.Principal));
    }

    private static Festa NovaFesta(string nome) => new()
    {
        Id = Guid.NewGuid(), Nome = nome, Local = "Parque", Cidade = "Jaú", ResponsavelPromossoria = "Comissão",
        DataInicio = new DateTime(2025, 6, 1), DataTermino = new DateTime(2025, 6, 3), VencimentoPromossoria = new DateTime(2025, 9, 1)
    };

    [Fact]
    public async Task Festa_do_usuario_listada_e_some_ao_ser_excluida()
    {
        var repositorio = new FestaRepository(_banco);
        var festa = NovaFesta("Festa do Peão");
        await repositorio.AdicionarAsync(festa);
        // FestaListaViewModel.Buscar's query for a user who is not an admin.
        async Task<List<Festa>> Listar() => (await repositorio.ListarTodosAsync(1, 50, query =>
        {
            // A non-admin sees only the festivals that carry their own Id as CreatedBy. The name
            // filter below then keeps those whose name contains "Peão".
            query = query.Where(e => e.CreatedBy == Usuario.Id);
            string filtro = "%" + "Peão" + "%";
            query = query.Where(p => EF.Functions.Like(p.Nome, filtro));
            return query.OrderBy(p => p.Nome);
        })).Items.ToList();

        Assert.Single(await Listar());
        await repositorio.RemoverAsync(festa.Id);
        Assert.Empty(await Listar());
    }

    [Fact]
    public async Task Lote_separado_volta_com_a_prenda_e_some_ao_ser_excluido()
    {
        var festa = NovaFesta("Quermesse");
        await new FestaRepository(_banco).AdicionarAsync(festa);
        await new PrendaRepository(_banco).AdicionarAsync(new Prenda { Id = Guid.NewGuid(), Nome = "Novilha", Tipo = TipoPrenda.Principal });
        var prenda = Assert.Single(await BuscarPrendas("", TipoPrenda.Principal));
        var repositorio = new FestaPrendaSeparadaRepository(_banco);

        // As PrendasSeparadasViewModel.Salvar builds it: no Id, the festival and the picked prize attached.
        foreach (var lote in new[] { "1", "2" })
            await repositorio.AdicionarAsync(new FestaPrendaSeparada { Lote = lote, FestaId = festa.Id, Festa = festa, PrendaId = prenda.Id, Prenda = prenda });

        async Task<List<FestaPrendaSeparada>> Listar() => (await repositorio.ListarTodosAsync(1, tamanhoPagina: 50, filtro: query =>
        {
            query = query.Where(p => p.FestaId == festa.Id);
            // Lote is text, so "1" sorts before "2", and lotes[0] is lot "1".
            return query.OrderBy(p => p.Lote);
        })).Items.ToList();

        var lotes = await Listar();
        Assert.Equal(2, lotes.Count);
        // The test expects ListarTodosAsync to fill each row's Prenda navigation, not just
        // PrendaId.
        Assert.All(lotes, l => Assert.Equal("Novilha", l.Prenda.Nome));
        // With two lots separated for the festival the count is 2. After one is removed it drops
        // to 1.
        Assert.Equal(2, await repositorio.ObterQuantidadeGadoPendenteAsync(festa.Id));

        await repositorio.RemoverAsync(lotes[0].Id);
        Assert.Single(await Listar());
        Assert.Equal(1, await repositorio.ObterQuantidadeGadoPendenteAsync(festa.Id));
    }
}
