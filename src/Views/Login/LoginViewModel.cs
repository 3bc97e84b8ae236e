using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Models;
using PrinoZo.Services.Api;
using Newtonsoft.Json;
using Serilog;
using System.Net.Http;

namespace PrinoZo.Views.Login;

/// <summary>
/// Sends login and password to the server. On success the token is set, the terminal becomes
/// Program.Usuario and is stored as the session the next start reads back; a refusal shows the
/// server's message.
/// </summary>
public class LoginViewModel : ViewModelBase
{
    private readonly ApiService _apiService;
    private readonly IUsuarioLogadoRepository _usuarioLogadoRepository;

    public string Login { get; set; } = string.Empty;

    public string Senha { get; set; } = string.Empty;

    private string _mensagemErro = string.Empty;
    public string MensagemErro
    {
        get => _mensagemErro;
        set => SetProperty(ref _mensagemErro, value);
    }

    public AsyncRelayCommand EntrarCommand { get; }

    /// <summary>
    /// Raised after a successful login, so the view can close.
    /// </summary>
    public event Action? LoginRealizado;

    public LoginViewModel(ApiService apiService, IUsuarioLogadoRepository usuarioLogadoRepository)
    {
        _apiService = apiService;
        _usuarioLogadoRepository = usuarioLogadoRepository;
        EntrarCommand = new AsyncRelayCommand(Entrar);
    }

    private async Task Entrar(object? b)
    {
        try
        {
            MensagemErro = string.Empty;
            var resposta = await _apiService.Auth.LoginAsync(Login, Senha);

            if (resposta == null)
            {
                MensagemErro = "Não foi possível entrar. Tente novamente.";
                return;
            }

            _apiService.SetToken(resposta.token);

            var terminal = new Terminal
            {
                Id = Guid.Parse(resposta.terminalId),
                Nome = resposta.nome,
                IsAdmin = resposta.isAdmin,
                Login = Login,
                Senha = resposta.senha,
                Salt = resposta.salt,
                TokenAutenticacao = resposta.tokenAutenticacao,
                CreatedAt = DateTime.Now
            };

            await _usuarioLogadoRepository.SalvarUsuarioLogado(new UsuarioLogado { Json = JsonConvert.SerializeObject(terminal) });
            Program.Usuario = terminal;

            LoginRealizado?.Invoke();
        }
        catch (HttpRequestException ex)
        {
            // A 401 carries the server's own message.
            MensagemErro = ex.Message;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "EntrarCommand : LoginViewModel");
            MensagemErro = "Erro ao entrar. Tente novamente.";
        }
    }
}
