// Stand-in for the remote auth/sync server (not to be had here): the five endpoints the program's
// ApiService calls (src/Services/Api/Endpoints), on 127.0.0.1 only, over the in-memory Armazem.
// Start: dotnet run --project stubs/ServidorSync -- [porta] [login:senha:nome ...]
using System.Globalization;

namespace ServidorSync;

public sealed record PedidoLogin(string? login, string? senha);
public sealed record PedidoToken(string? tokenAutenticacao);
public sealed record PedidoUpload(Guid terminalId, List<Log> logs);

public static class Servidor
{
    public static void Main(string[] args)
    {
        var armazem = new Armazem();
        foreach (var conta in args.Skip(1).Select(a => a.Split(':', 3)))
            armazem.CriarTerminal(conta.Length > 2 ? conta[2] : conta[0], conta[0], conta[1]);
        var porta = args.Length > 0 ? int.Parse(args[0]) : 5080;
        Console.WriteLine($"Servidor de sincronização em http://127.0.0.1:{porta}");
        Criar(porta, armazem).Run();
    }

    /// <summary>Port 0 takes a free port; after StartAsync, Urls holds the real address.</summary>
    public static WebApplication Criar(int porta, Armazem armazem)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls($"http://127.0.0.1:{porta}");
        var app = builder.Build();

        // The client's connectivity check asks the server itself.
        app.MapGet("/", () => "ok");

        app.MapPost("/auth/login", (PedidoLogin pedido) =>
        {
            var conta = armazem.Autenticar(pedido.login, pedido.senha);
            return conta == null ? NaoAutorizado("Usuário ou senha inválidos.") : Results.Ok(Resposta(armazem, conta));
        });

        app.MapPost("/auth/withToken", (PedidoToken pedido) =>
        {
            var conta = armazem.PorTokenAutenticacao(pedido.tokenAutenticacao);
            return conta == null ? NaoAutorizado("Sessão expirada. Faça login novamente.") : Results.Ok(Resposta(armazem, conta));
        });

        app.MapGet("/sync/countLogs", (HttpContext http, Guid terminalId, string lastSync) =>
            Terminal(armazem, http) == null ? NaoAutorizado("Token inválido.") : Results.Ok(armazem.DosOutros(terminalId, Data(lastSync)).Count));

        app.MapPost("/sync/uploadLogs", (HttpContext http, PedidoUpload pedido) =>
            Terminal(armazem, http) == null ? NaoAutorizado("Token inválido.") : Results.Ok(new { recebidos = armazem.Receber(pedido.terminalId, pedido.logs) }));

        app.MapGet("/sync/downloadLogs", (HttpContext http, string lastSync) =>
            Terminal(armazem, http) is Guid terminal ? Results.Ok(armazem.DosOutros(terminal, Data(lastSync))) : NaoAutorizado("Token inválido."));

        return app;
    }

    private static object Resposta(Armazem armazem, Conta conta) => new
    {
        nome = conta.Nome,
        token = armazem.EmitirToken(conta),
        isAdmin = conta.IsAdmin,
        tokenAutenticacao = conta.TokenAutenticacao,
        terminalId = conta.Id.ToString(),
        salt = conta.Salt,
        senha = conta.Hash
    };

    private static IResult NaoAutorizado(string erro) => Results.Json(new { erro }, statusCode: StatusCodes.Status401Unauthorized);

    private static Guid? Terminal(Armazem armazem, HttpContext http)
    {
        var cabecalho = http.Request.Headers.Authorization.ToString();
        return cabecalho.StartsWith("Bearer ") ? armazem.TerminalDoToken(cabecalho["Bearer ".Length..]) : null;
    }

    /// <summary>The client writes the mark with the round-trip format ("O").</summary>
    private static DateTime Data(string texto) => DateTime.Parse(texto, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
}
