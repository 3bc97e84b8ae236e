// Stand-in for the remote auth/sync server (not to be had here): its in-memory store. Terminal
// accounts with PBKDF2 passwords (as the program's SenhaHelper checks them), the access tokens it
// issued, and the change logs each terminal uploaded.
using System.Security.Cryptography;

namespace ServidorSync;

public sealed record Conta(Guid Id, string Nome, string Login, string Salt, string Hash, bool IsAdmin, string TokenAutenticacao);

/// <summary>One change-log row as the client sends and reads it (its LogAlteracoes).</summary>
public sealed record Log(Guid Id, string TabelaAlterada, string Acao, string RegistroId, string? DadosAntes, string? DadosDepois, string? Usuario, DateTime DataAlteracao);

public sealed class Armazem
{
    private readonly object _trava = new();
    private readonly List<Conta> _contas = new();
    private readonly Dictionary<string, Guid> _tokens = new();
    private readonly List<(Guid TerminalId, Log Log)> _logs = new();

    /// <summary>Same derivation as SenhaHelper.VerificarSenha: PBKDF2, SHA-256, 10000 rounds, 32 bytes.</summary>
    private static string Derivar(string senha, byte[] salt) =>
        Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(senha, salt, 10000, HashAlgorithmName.SHA256, 32));

    public Conta CriarTerminal(string nome, string login, string senha, bool isAdmin = false)
    {
        var salt = RandomNumberGenerator.GetBytes(16);
        var conta = new Conta(Guid.NewGuid(), nome, login, Convert.ToBase64String(salt), Derivar(senha, salt), isAdmin,
            Convert.ToHexString(RandomNumberGenerator.GetBytes(32)));
        lock (_trava)
            _contas.Add(conta);
        return conta;
    }

    public Conta? Autenticar(string? login, string? senha)
    {
        lock (_trava)
        {
            var conta = _contas.FirstOrDefault(c => c.Login == login);
            return conta != null && senha != null && Derivar(senha, Convert.FromBase64String(conta.Salt)) == conta.Hash ? conta : null;
        }
    }

    public Conta? PorTokenAutenticacao(string? token)
    {
        lock (_trava)
            return _contas.FirstOrDefault(c => c.TokenAutenticacao == token);
    }

    /// <summary>Issues a new access token for the terminal; sync requests carry it as Bearer.</summary>
    public string EmitirToken(Conta conta)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        lock (_trava)
            _tokens[token] = conta.Id;
        return token;
    }

    public Guid? TerminalDoToken(string? token)
    {
        lock (_trava)
            return token != null && _tokens.TryGetValue(token, out var id) ? id : null;
    }

    /// <summary>A log already received (a retried batch) is kept once.</summary>
    public int Receber(Guid terminalId, IEnumerable<Log> logs)
    {
        lock (_trava)
        {
            var novos = logs.Where(l => _logs.All(r => r.Log.Id != l.Id)).ToList();
            _logs.AddRange(novos.Select(l => (terminalId, l)));
            return novos.Count;
        }
    }

    /// <summary>The other terminals' logs newer than the mark, oldest first (ties in arrival order).</summary>
    public List<Log> DosOutros(Guid terminalId, DateTime desde)
    {
        lock (_trava)
            return _logs.Where(r => r.TerminalId != terminalId && r.Log.DataAlteracao > desde)
                .Select(r => r.Log).OrderBy(l => l.DataAlteracao).ToList();
    }
}
