/*
 * Tests the client's login, logout, password check and sync against a ServidorSync server hosted
 * inside the test process. xUnit builds a new instance for each test, so each test gets its own
 * Armazem and server, and the server is disposed after the test. Logins go through
 * LoginViewModel.EntrarCommand, which sets the static Program.Usuario and stores the session in a
 * UsuarioLogadoRepository. The sync test uses two BancoEmMemoria databases as two terminals
 * sharing one server.
 */
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using PrinoZo.Data.Repositories.Implementations;
using PrinoZo.Models;
using PrinoZo.Services.Api;
using PrinoZo.Tests.Apoio;
using PrinoZo.Views.Login;
using PrinoZo.Views.Senha;
using ServidorSync;

namespace PrinoZo.Tests;

/// <summary>
/// Login and logout, the password check and a sync round, against the stand-in server started
/// in-process on loopback (ApiConfig.BaseUrl points at it).
/// </summary>
public sealed class SessaoTests : IAsyncLifetime
{
    private readonly Armazem _armazem = new();
    private WebApplication _servidor = null!;

    public async Task InitializeAsync()
    {
        _servidor = Servidor.Criar(0, _armazem);
        await _servidor.StartAsync();
        // BaseUrl is a static setting read from the server's actual addresses, so it can only be
        // assigned after StartAsync.
        ApiConfig.BaseUrl = _servidor.Urls.First();
    }

    public async Task DisposeAsync()
    {
        // Program.Usuario is static and login sets it, so clearing it here keeps one test's
        // terminal from showing up in the next; the wrong-password check relies on it starting
        // null.
        Program.Usuario = null!;
        await _servidor.DisposeAsync();
    }

    private static async Task<(ApiService Api, Terminal Terminal)> Entrar(BancoEmMemoria banco, string login, string senha)
    {
        var api = new ApiService();
        // The tuple takes Program.Usuario because the login command stores the logged-in terminal
        // there rather than returning it.
        await new LoginViewModel(api, new UsuarioLogadoRepository(banco)) { Login = login, Senha = senha }.EntrarCommand.ExecuteAsync();
        return (api, Program.Usuario);
    }

    [Fact]
    public async Task Login_guarda_a_sessao_que_o_logout_remove_e_senha_errada_mostra_a_mensagem_do_servidor()
    {
        var conta = _armazem.CriarTerminal("Caixa 1", "caixa1", "segredo");
        using var banco = new BancoEmMemoria();
        var sessoes = new UsuarioLogadoRepository(banco);
        var api = new ApiService();

        // The password differs from the stored one only in the case of its first letter, so the
        // check is case-sensitive. A failed login leaves Program.Usuario null, shows the server's
        // message and stores no session.
        var errado = new LoginViewModel(api, sessoes) { Login = "caixa1", Senha = "Segredo" };
        await errado.EntrarCommand.ExecuteAsync();
        Assert.Null(Program.Usuario);
        Assert.Equal("Usuário ou senha inválidos.", errado.MensagemErro);
        Assert.Null(await sessoes.BuscaUsuarioLogado());

        await new LoginViewModel(api, sessoes) { Login = "caixa1", Senha = "segredo" }.EntrarCommand.ExecuteAsync();
        Assert.Equal(conta.Id, Program.Usuario?.Id);

        // The next start reads the session back, and the periodic check renews the token with it.
        var sessao = JsonConvert.DeserializeObject<Terminal>((await sessoes.BuscaUsuarioLogado())!.Json)!;
        Assert.Equal((conta.Id, "Caixa 1"), (sessao.Id, sessao.Nome));
        Assert.NotNull(await api.Auth.LoginComToken(sessao.TokenAutenticacao));

        await sessoes.RemoveUsuarioLogado();
        Assert.Null(await sessoes.BuscaUsuarioLogado());
    }

    [Theory]
    [InlineData("segredo", true)]
    [InlineData("segredo ", false)]
    public async Task Senha_confere_com_o_sal_e_o_hash_do_terminal_logado(string senha, bool aceita)
    {
        _armazem.CriarTerminal("Caixa 1", "caixa1", "segredo");
        using var banco = new BancoEmMemoria();
        await Entrar(banco, "caixa1", "segredo");

        // SenhaViewModel takes no dependencies and checks against the terminal Entrar just logged
        // in. The comparison is exact, so the trailing space in the second case is rejected.
        Assert.Equal(aceita, new SenhaViewModel { Senha = senha }.Verificar());
    }

    /// <summary>The sync's upload query: the logs after the upload mark.</summary>
    private static async Task<List<LogAlteracoes>> LogsParaEnviar(BancoEmMemoria banco, DateTime marca)
    {
        // Page 1 of up to 100 logs, strictly after the mark and oldest first; with
        // DateTime.MinValue every log is returned.
        var (pagina, _) = await new LogAlteracoesRepository(banco).ListarTodosAsync(1, 100,
            query => query.Where(e => e.DataAlteracao > marca).OrderBy(e => e.DataAlteracao));
        return pagina.ToList();
    }

    /// <summary>The periodic check's query: one of this terminal's logs after the upload mark.</summary>
    private static async Task<bool> UploadPendente(BancoEmMemoria banco, Terminal usuario, DateTime marca)
    {
        // A page size of 1 is enough to test existence. Usuario holds the terminal Id as a string,
        // so only this terminal's logs count.
        var (logs, _) = await new LogAlteracoesRepository(banco).ListarTodosAsync(1, 1,
            query => query.Where(e => e.Usuario == usuario.Id.ToString() && e.DataAlteracao > marca));
        return logs.Any();
    }

    [Fact]
    public async Task Sincronizacao_envia_os_logs_deste_terminal_e_baixa_os_dos_outros()
    {
        _armazem.CriarTerminal("Caixa 1", "caixa1", "um");
        _armazem.CriarTerminal("Caixa 2", "caixa2", "dois");
        using var bancoOutro = new BancoEmMemoria();
        using var banco = new BancoEmMemoria();

        // The other terminal saves Maria, which writes a log to its own database, and uploads it
        // before this terminal syncs.
        var (apiOutro, _) = await Entrar(bancoOutro, "caixa2", "dois");
        await new PessoaRepository(bancoOutro).AdicionarAsync(new Pessoa { Nome = "Maria" });
        await apiOutro.Sync.EnviarLogsAsync(await LogsParaEnviar(bancoOutro, DateTime.MinValue));

        var (api, eu) = await Entrar(banco, "caixa1", "um");
        await new PessoaRepository(banco).AdicionarAsync(new Pessoa { Nome = "João" });
        var controles = new ControleSincronizacaoRepository(banco);
        // No control row exists before the first sync.
        Assert.Null(await controles.UltimaSincronizacao(eu.Id));

        // The periodic check: something waits on both sides.
        Assert.Equal(1, await api.Sync.VerificaQtdLogParaDownload(DateTime.MinValue));
        Assert.True(await UploadPendente(banco, eu, DateTime.MinValue));

        var enviados = await LogsParaEnviar(banco, DateTime.MinValue);
        await api.Sync.EnviarLogsAsync(enviados);
        // Only Maria comes back even though João was just uploaded, so a download excludes the
        // caller's own logs.
        var baixado = Assert.Single(await api.Sync.BaixarLogsAsync(DateTime.MinValue));
        Assert.Equal(("Pessoa", "Added"), (baixado.TabelaAlterada, baixado.Acao));
        Assert.Equal("Maria", JsonConvert.DeserializeObject<Pessoa>(baixado.DadosDepois)!.Nome);
        // The newest uploaded and downloaded dates become the lower bounds for the next check,
        // which is why both checks below then find nothing.
        await controles.RegistrarSincronizacaoAsync(eu.Id, enviados.Max(e => e.DataAlteracao), baixado.DataAlteracao);

        var controle = await controles.UltimaSincronizacao(eu.Id);
        Assert.Equal(baixado.DataAlteracao, controle.UltimaDataDownload);
        Assert.Equal(0, await api.Sync.VerificaQtdLogParaDownload(controle.UltimaDataDownload));
        Assert.False(await UploadPendente(banco, eu, controle.UltimaDataUpload));

        // The other terminal now gets this one's change.
        var recebido = Assert.Single(await apiOutro.Sync.BaixarLogsAsync(DateTime.MinValue));
        Assert.Equal("João", JsonConvert.DeserializeObject<Pessoa>(recebido.DadosDepois)!.Nome);
    }
}
