/*
 * Runs the main window: who is signed in, the colour theme, and a two-way sync between the local
 * database and the remote API. VerificaUsuarioLogadoCommand takes the user in Program.Usuario or
 * restores or demands a login, and once a user is known it starts a timer that checks every 15
 * minutes whether anything waits to be sent or fetched. That check sets SyncPendente, which, with
 * VerificandoSync and Sincronizando, decides whether SincronizarCommand may run. A sync uploads
 * local change logs in retried batches, replays downloaded logs in one transaction, and only then
 * moves the stored sync marks.
 */
using PrinoZo.Data;
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Models;
using PrinoZo.Services.Api;
using PrinoZo.Services.Navigation;
using PrinoZo.Views.Login;
using PrinoZo.Views.ProgressBar;
using MaterialDesignThemes.Wpf;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace PrinoZo.Views.MainWindow
{
    public class MainWindowViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IUsuarioLogadoRepository _usuarioLogadoRepository;
        private readonly IControleSincronizacaoRepository _controleSincronizacaoRepository;
        private readonly ILogAlteracoesRepository _logAlteracoesRepository;
        private readonly ApiService _apiService;
        private readonly IDbContextFactory<AppDbContext> _dbContextFactory;
        /// <summary>
        /// Created by IniciarVerificacaoSync and disposed by PararVerificacaoSync; null when no
        /// periodic check is scheduled.
        /// </summary>
        private System.Threading.Timer? _syncTimer;
        /// <summary>
        /// Set to 1 while a timer run is in progress and back to 0 when it ends; runs that find it
        /// already at 1 return at once, so checks never overlap.
        /// </summary>
        private int _verificacaoSyncEmAndamento;

        public bool Logado { get; set; }

        public string NomeUsuario { get; set; } = string.Empty;

        public string VersaoApp { get; } = $"V {Assembly.GetExecutingAssembly().GetName().Version}";

        private bool _verificandoSync;
        public bool VerificandoSync
        {
            get => _verificandoSync;
            set
            {
                if (_verificandoSync != value)
                {
                    _verificandoSync = value;
                    OnPropertyChanged(nameof(VerificandoSync));
                }
            }
        }

        private bool _syncPendente;
        public bool SyncPendente
        {
            get => _syncPendente;
            set
            {
                if (_syncPendente != value)
                {
                    _syncPendente = value;
                    OnPropertyChanged(nameof(SyncPendente));
                }
            }
        }

        private bool _sincronizando;
        public bool Sincronizando
        {
            get => _sincronizando;
            set
            {
                if (_sincronizando != value)
                {
                    _sincronizando = value;
                    OnPropertyChanged(nameof(Sincronizando));
                }
            }
        }

        private PackIconKind _iconeTema;
        public PackIconKind IconeTema
        {
            get { return _iconeTema; }
            set
            {
                _iconeTema = value;
                OnPropertyChanged(nameof(IconeTema));
            }
        }

        // Comandos
        public ICommand AbrirPessoaListaCommand { get; }
        public ICommand AlteraTemaCommand { get; }
        public ICommand AbrirConfiguracoesSistemaCommand { get; }
        public RelayCommand VerificaUsuarioLogadoCommand { get; }
        public AsyncRelayCommand LogoutCommand { get; }
        public AsyncRelayCommand SincronizarCommand { get; }

        /// <summary>
        /// The command may run only when the last check found pending data and neither a check nor
        /// a sync is busy.
        /// </summary>
        private bool PodeSincronizar(object? b)
        {
            return !VerificandoSync && !Sincronizando && SyncPendente;
        }

        public MainWindowViewModel(
            INavigationService navigationService,
            IUsuarioLogadoRepository usuarioLogadoRepository,
            IControleSincronizacaoRepository controleSincronizacaoRepository,
            ILogAlteracoesRepository logAlteracoesRepository,
            ApiService apiService,
            IDbContextFactory<AppDbContext> dbContextFactory)
        {
            _navigationService = navigationService;
            _usuarioLogadoRepository = usuarioLogadoRepository;
            _controleSincronizacaoRepository = controleSincronizacaoRepository;
            _logAlteracoesRepository = logAlteracoesRepository;
            _apiService = apiService;
            _dbContextFactory = dbContextFactory;
            AbrirPessoaListaCommand = new RelayCommand(_ => _navigationService.OpenPessoaLista());
            AlteraTemaCommand = new AsyncRelayCommand(AlteraTema);
            AbrirConfiguracoesSistemaCommand = new RelayCommand(_ => _navigationService.OpenConfiguracoesSistema());
            VerificaUsuarioLogadoCommand = new RelayCommand(VerificaUsuarioLogado);
            LogoutCommand = new AsyncRelayCommand(Logout);
            SincronizarCommand = new AsyncRelayCommand(Sincronizar, PodeSincronizar);

            AtualizarIconeTema();
            // SincronizarCommand is registered against the three properties that PodeSincronizar
            // reads.
            RegisterCommandForProperty(nameof(VerificandoSync), SincronizarCommand);
            RegisterCommandForProperty(nameof(Sincronizando), SincronizarCommand);
            RegisterCommandForProperty(nameof(SyncPendente), SincronizarCommand);
        }

        /// <summary>
        /// Either starts the session from the user already in memory, or hands over to ForcaLogin,
        /// which calls this command again once a user is set. The two methods loop until a user
        /// exists or the application shuts down.
        /// </summary>
        private void VerificaUsuarioLogado(object? b)
        {
            try
            {
                // Program.Usuario is the in-memory session; ForcaLogin and actionLogout are the
                // places here that set or clear it.
                var usuarioLogado = Program.Usuario;

                if (usuarioLogado != null)
                {
                    Logado = true;
                    NomeUsuario = usuarioLogado.Nome;
                    OnPropertyChanged(nameof(Logado));
                    OnPropertyChanged(nameof(NomeUsuario));
                    // Starts the sync check only after a user is known, because each timer run
                    // also returns early when Program.Usuario is null.
                    IniciarVerificacaoSync();

                    return;
                }
                else
                {
                    // ForcaLogin is started without being awaited, so its exceptions are not seen
                    // by the catch below; ForcaLogin reports them itself.
                    _ = ForcaLogin();
                }                
            }
            catch (Exception ex)
            {
                Log.Error(ex, "VerificaUsuarioLogadoCommand : MainWindowViewModel");
            }
        }

        /// <summary>
        /// Restores a session from the stored record when there is one, otherwise shows the login
        /// dialog. A user who closes the dialog without logging in ends the application.
        /// </summary>
        private async Task ForcaLogin()
        {
            try
            {
                // A stored record means an earlier login was kept, so the dialog is skipped.
                var usuarioLogado = await _usuarioLogadoRepository.BuscaUsuarioLogado();

                if (usuarioLogado == null)
                {
                    await _navigationService.AbrirDialogAsync<object>(() =>
                    {
                        var loginViewModel = new LoginViewModel(_apiService, _usuarioLogadoRepository);
                        return new LoginView(loginViewModel);
                    });

                    // The dialog is awaited until it closes, and a successful login is recognised
                    // only by Program.Usuario being set afterwards.
                    if (Program.Usuario == null)
                    {
                        MessageBox.Show("Obrigatório estar logado para acessar o sistema. \n\n O Sistema será fechado.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Information);

                        Application.Current.Shutdown();
                        return;
                    }

                    // Runs the check again, which now finds the user and starts the sync timer.
                    VerificaUsuarioLogadoCommand.Execute(null);
                }
                else
                {
                    try
                    {
                        // The stored record keeps the user as JSON; if it cannot be read,
                        // actionLogout removes it, so the next check opens the login dialog.
                        Program.Usuario = JsonConvert.DeserializeObject<Terminal>(usuarioLogado.Json);
                        VerificaUsuarioLogadoCommand.Execute(null);
                    }
                    catch (Exception)
                    {
                        await actionLogout();
                    }
                }
            }
            catch (Exception ex)
            {
                // Nothing awaits this task: the failure is logged and shown, and, as when the
                // login is refused, the system closes.
                Log.Error(ex, "ForcaLogin : MainWindowViewModel");
                MessageBox.Show("Não foi possível verificar o login: " + ex.Message + "\n\n O Sistema será fechado.", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Asks for confirmation first; answering No leaves the session untouched.
        /// </summary>
        private async Task Logout(object? b)
        {
            try
            {
                if (MessageBox.Show("Deseja realmente sair da sua conta?", "Atenção", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                {
                    await actionLogout();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "LogoutCommand : MainWindowViewModel");
            }
        }

        /// <summary>
        /// Shared by the Logout command, by ForcaLogin when the stored session is unreadable, and
        /// by GetAndSetToken when the token is refused.
        /// </summary>
        private async Task actionLogout()
        {
            try
            {
                // Cleared before the stored record is removed, so a timer run that starts in
                // between already sees no user and returns.
                Program.Usuario = null;
                await _usuarioLogadoRepository.RemoveUsuarioLogado();
                Logado = false;
                OnPropertyChanged(nameof(Logado));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Logout : MainWindowViewModel");
            }
            finally
            {
                // The check runs even when clearing the stored session fails, so the login dialog
                // appears again in every case. The periodic check logs out from a timer thread, and
                // the login window can only be opened on the UI thread.
                Application.Current.Dispatcher.Invoke(() => VerificaUsuarioLogadoCommand.Execute(null));
            }
        }

        /// <summary>
        /// Switches the theme at once and then tries to keep the choice. It is saved only into the
        /// first configuration row; when the table has no row, the switch lasts only for this run.
        /// </summary>
        private async Task AlteraTema(object? b)
        {
            ThemeService.Alternar();
            AtualizarIconeTema();

            await using ConfigDbContext db = new ConfigDbContext();

            ConexaoConfig? configTema = await db.Configuracoes.FirstOrDefaultAsync();

            if (configTema != null)
            {
                // Stores the state the theme has after the switch, read back from ThemeService.
                configTema.TemaPreferido = ThemeService.EstaEscuro() ? "escuro" : "claro";
                db.Configuracoes.Update(configTema);
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// The icon shows the theme a click switches to: a sun while dark, a moon while light.
        /// </summary>
        private void AtualizarIconeTema()
        {
            IconeTema = ThemeService.EstaEscuro()
                ? PackIconKind.WeatherSunny
                : PackIconKind.WeatherNight;
        }

        /// <summary>
        /// The timer's due time is zero, so the first check starts at once on a thread-pool thread
        /// and repeats every 15 minutes. Each run needs internet, no sync in progress and a
        /// signed-in user, then renews the token and sets SyncPendente from the server's and the
        /// local database's pending logs.
        /// </summary>
        public void IniciarVerificacaoSync()
        {
            // Disposing any earlier timer first means logging in again never leaves two timers
            // running.
            PararVerificacaoSync();

            var intervalo = TimeSpan.FromMinutes(15);

            _syncTimer = new System.Threading.Timer(async _ =>
            {
                // Exchange writes 1 and returns the old value; 1 means an earlier run is still
                // awaiting, so this tick is dropped rather than queued.
                if (Interlocked.Exchange(ref _verificacaoSyncEmAndamento, 1) == 1)
                    return;

                try
                {
                    try
                    {
                        bool haDadosDownload = false;
                        bool haDadosUpload = false;

                        // An early return here still reaches the outer finally, which clears
                        // VerificandoSync and releases the flag.
                        if (!await TemInternetAsync() || Sincronizando)
                            return;

                        var usuario = Program.Usuario;
                        if (usuario == null)
                            return;

                        // A refused token logs the user out and throws, and the catch below only
                        // logs it.
                        await GetAndSetToken();

                        // VerificandoSync is bound to the window, so it is set on the UI thread
                        // through the dispatcher, not from the timer thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            VerificandoSync = true;
                            OnPropertyChanged(nameof(VerificandoSync));
                        });

                        var controle = await _controleSincronizacaoRepository.UltimaSincronizacao(usuario.Id);

                        // With no stored control row, both marks start at DateTime.MinValue, so
                        // every log on both sides counts as pending.
                        controle ??= new ControleSincronizacao
                        {
                            TerminalId = usuario.Id,
                            UltimaDataUpload = DateTime.MinValue,
                            UltimaDataDownload = DateTime.MinValue,
                        };

                        // The server reports how many logs are newer than the download mark; any
                        // count above zero means something to fetch.
                        haDadosDownload = await _apiService.Sync.VerificaQtdLogParaDownload(controle.UltimaDataDownload) > 0;
                        // A page of size 1 is enough to learn whether at least one log by this
                        // user is newer than the upload mark.
                        var (logs, _) = await _logAlteracoesRepository.ListarTodosAsync(1, 1,
                            query => query.Where(e => e.Usuario == usuario.Id.ToString() && e.DataAlteracao > controle.UltimaDataUpload));

                        haDadosUpload = logs.Any();

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SyncPendente = haDadosDownload || haDadosUpload;
                            OnPropertyChanged(nameof(SyncPendente));
                        });
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "IniciarVerificacaoSync : MainWindowViewModel");
                    }
                }
                finally
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        VerificandoSync = false;
                        OnPropertyChanged(nameof(VerificandoSync));
                    });

                    // Released last, after the UI flag is cleared, so the next tick can start.
                    Volatile.Write(ref _verificacaoSyncEmAndamento, 0);
                }

            }, null, TimeSpan.Zero, intervalo);
        }


        /// <summary>
        /// Reachability means an HTTP success from the API base address within five seconds.
        /// ResponseHeadersRead lets the call finish without reading the body, and any exception,
        /// such as a timeout or a name lookup failure, counts as no internet.
        /// </summary>
        private static async Task<bool> TemInternetAsync()
        {
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
                // The sync server itself is asked (ApiConfig.BaseUrl, a setting), not a fixed address.
                var response = await client.GetAsync(ApiConfig.BaseUrl, HttpCompletionOption.ResponseHeadersRead);
                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Can be called when no timer exists; it then only leaves the field null.
        /// </summary>
        public void PararVerificacaoSync()
        {
            _syncTimer?.Dispose();
            _syncTimer = null;
        }

        /// <summary>
        /// Uploads newer local logs, then downloads and applies remote logs, and last of all stores
        /// the new marks. When any step throws, the error is only logged and the marks stay where
        /// they were, so the next sync sends and fetches the same range again.
        /// </summary>
        public async Task Sincronizar(object? b)
        {
            try
            {
                MessageBoxResult confirmacao = MessageBox.Show("Tem certeza que deseja sincronizar os dados?", "Confirmar sincronização", MessageBoxButton.YesNo, MessageBoxImage.Warning); if (confirmacao == MessageBoxResult.No)
                    return;

                var usuario = Program.Usuario;

                if (usuario == null)
                    return;

                // Setting this disables SincronizarCommand through PodeSincronizar and makes timer
                // runs return early while the sync is running.
                Sincronizando = true;
                OnPropertyChanged(nameof(Sincronizando));

                try
                {
                    ProgressBarWindow.Mostrar();

                    using var cts = new CancellationTokenSource();
                    var ct = cts.Token;

                    var controle = await _controleSincronizacaoRepository.UltimaSincronizacao(usuario.Id);

                    controle ??= new ControleSincronizacao
                    {
                        TerminalId = usuario.Id,
                        UltimaDataUpload = DateTime.MinValue,
                        UltimaDataDownload = DateTime.MinValue,
                    };

                    if (controle == null)
                        return;

                    DateTime newDataUpload;

                    // The token is renewed before any upload; if it is refused, the user is logged
                    // out and the catch below ends the sync.
                    await GetAndSetToken();
                    // Starts at the old mark, so the upload mark does not move when there is
                    // nothing to send.
                    newDataUpload = controle.UltimaDataUpload;
                    // =========================
                    // UPLOAD (paginado)
                    // =========================
                    int page = 1;
                    const int pageSize = 100;

                    while (true)
                    {
                        var (logsPage, logsTotal) = await _logAlteracoesRepository.ListarTodosAsync(page, pageSize,
                            query =>
                            query
                            .Where(e => e.DataAlteracao > controle.UltimaDataUpload)
                            .OrderBy(e => e.DataAlteracao));

                        var logsList = logsPage.ToList();

                        if (logsList.Count == 0)
                            break;

                        // Each page of up to 100 logs goes out in requests of 25: a page of 100
                        // makes four requests, a page of 30 makes two, of 25 and 5.
                        const int innerBatchSize = 25;

                        for (int i = 0; i < logsList.Count; i += innerBatchSize)
                        {
                            var lote = logsList.Skip(i).Take(innerBatchSize).ToList();

                            // Each request gets up to three tries of 30 seconds each; if the last
                            // try fails, the exception ends the whole sync before any mark is
                            // saved.
                            await SendWithRetriesAsync(async innerCt =>
                            {
                                await _apiService.Sync.EnviarLogsAsync(lote, innerCt);
                            }, "Enviar lote de sincronização", maxTentativas: 3, timeoutPorOperacao: TimeSpan.FromSeconds(30), ct: ct);

                            await Task.Delay(200, ct);
                        }

                        // The pages after the last upload mark are read in turn (230 pending logs
                        // give pages of 100, 100 and 30, then an empty page ends the loop), so logs
                        // sharing a timestamp across a page boundary are all sent. The newest
                        // timestamp sent becomes the new upload mark.
                        newDataUpload = logsList.Max(e => e.DataAlteracao);
                        page++;
                    }

                    // Fetched after the upload, so logs this terminal has just sent can come back
                    // in the list and are replayed like any others.
                    List<LogAlteracoes> logsBaixados = await _apiService.Sync.BaixarLogsAsync(controle.UltimaDataDownload);

                    await using var dbContext = await _dbContextFactory.CreateDbContextAsync(ct);

                    // Every downloaded change is applied in one transaction, so a failure before
                    // the commit leaves the local tables unchanged.
                    await using var transaction = await dbContext.Database.BeginTransactionAsync(ct);

                    if (logsBaixados.Count > 0)
                    {
                        // Replayed in time order, so when a record has several logs the newest
                        // state is applied last.
                        foreach (var log in logsBaixados.OrderBy(l => l.DataAlteracao))
                        {
                            // The table name is resolved to a type in PrinoZo.Models; logs for
                            // names that do not resolve are skipped.
                            var tipoEntidade = System.Type.GetType($"PrinoZo.Models.{log.TabelaAlterada}");

                            if (tipoEntidade == null)
                                continue;

                            // Prefers the after-image and falls back to the before-image when
                            // there is none; a log with neither is skipped.
                            var json = log.DadosDepois ?? log.DadosAntes;

                            if (string.IsNullOrWhiteSpace(json))
                                continue;

                            var entidade = JsonConvert.DeserializeObject(json, tipoEntidade);

                            if (entidade == null)
                                continue;

                            // The entity type is known only at run time, so the generic Set method
                            // is found by reflection and closed over that type.
                            var dbSetObj = (typeof(DbContext)
                                .GetMethod(nameof(DbContext.Set), Type.EmptyTypes) ?? throw new InvalidOperationException("Não foi possível localizar DbContext.Set durante a sincronização."))
                                .MakeGenericMethod(tipoEntidade)
                                .Invoke(dbContext, null);
                            
                            if (dbSetObj == null)
                                throw new InvalidOperationException($"Não foi possível acessar o conjunto da entidade {tipoEntidade.Name}.");

                            // Records are looked up by a Guid key; logs whose RegistroId is not a
                            // Guid are skipped.
                            if (!Guid.TryParse(log.RegistroId, out var id))
                                continue;

                            // FindAsync also looks at entities already tracked by this context, so
                            // a record added by an earlier log in this batch is found by a later
                            // Modified or Deleted log.
                            var entidadeExistente = await ((dynamic)dbSetObj).FindAsync(id);

                            // Added inserts only when the record is missing, Modified updates it
                            // or inserts it when missing, and Deleted removes it only when
                            // present. Any other action value is ignored.
                            if (log.Acao == "Added")
                            {
                                if (entidadeExistente == null)
                                    dbContext.Add(entidade);
                            }
                            else if (log.Acao == "Modified")
                            {
                                if (entidadeExistente != null)
                                {
                                    dbContext.Entry(entidadeExistente).CurrentValues.SetValues(entidade);
                                }
                                else
                                {
                                    dbContext.Add(entidade);
                                }
                            }
                            else if (log.Acao == "Deleted")
                            {
                                if (entidadeExistente != null)
                                    dbContext.Remove(entidadeExistente);
                            }
                        }
                    }
                    // The newest downloaded timestamp becomes the new mark; with nothing
                    // downloaded, the old mark is kept.
                    var dataMaxDownloadEfetivo = logsBaixados.Count > 0
                        ? logsBaixados.Max(e => e.DataAlteracao)
                        : controle.UltimaDataDownload;

                    await dbContext.SaveChangesSemLogsSincronizacaoAsync(ct);
                    await transaction.CommitAsync(ct);
                    // The marks are written only after the commit; both are saved together for
                    // this user.
                    await _controleSincronizacaoRepository.RegistrarSincronizacaoAsync(usuario.Id, newDataUpload, dataMaxDownloadEfetivo);


                    // Cleared right away; the next timer run checks again.
                    SyncPendente = false;
                    OnPropertyChanged(nameof(SyncPendente));
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "SincronizarCommand : MainWindowViewModel");
                }
            }
            finally
            {
                // Runs even when the user declines or the sync fails, so the command can be used
                // again.
                Sincronizando = false;
                OnPropertyChanged(nameof(Sincronizando));
                ProgressBarWindow.Fechar();
            }
        }

        /// <summary>
        /// Runs an action up to maxTentativas times, each try limited to timeoutPorOperacao through
        /// a token linked to ct. It retries only on a timeout of its own or an
        /// HttpRequestException. Any other exception, or a cancellation through ct, ends it at
        /// once.
        /// </summary>
        private static async Task SendWithRetriesAsync(Func<CancellationToken, Task> action, string op, int maxTentativas, TimeSpan timeoutPorOperacao, CancellationToken ct)
        {
            int tentativa = 1;
            int baseDelayMs = 300;

            while (true)
            {
                using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                timeoutCts.CancelAfter(timeoutPorOperacao);

                try
                {
                    // On the last try the catch filters no longer match, so that try's own
                    // exception reaches the caller.
                    await action(timeoutCts.Token).ConfigureAwait(false);

                    break;
                }
                catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested && !ct.IsCancellationRequested && tentativa < maxTentativas)
                {
                    // tentativa por timeout local
                }
                catch (HttpRequestException) when (tentativa < maxTentativas)
                {
                    // falha de rede
                }

                if (tentativa >= maxTentativas)
                    throw new TimeoutException($"{op}: falhou após {tentativa} tentativas.");

                // Waits grow from 300 ms and double each try, up to 10 seconds, plus 100 to 399 ms
                // of jitter: about 400–699 ms after the first try and 700–999 ms after the second.
                var jitter = Random.Shared.Next(100, 400);
                await Task.Delay(Math.Min(baseDelayMs * (int)Math.Pow(2, tentativa - 1), 10000) + jitter, ct).ConfigureAwait(false);
                tentativa++;
            }
        }

        /// <summary>
        /// Same tries, timeouts and waits as the method above, but returns the action's result from
        /// the first try that succeeds.
        /// </summary>
        private static async Task<T> SendWithRetriesAsync<T>(Func<CancellationToken, Task<T>> action, string op, int maxTentativas, TimeSpan timeoutPorOperacao, CancellationToken ct)
        {
            int tentativa = 1;
            int baseDelayMs = 300;

            while (true)
            {
                using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                timeoutCts.CancelAfter(timeoutPorOperacao);

                try
                {
                    return await action(timeoutCts.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested && !ct.IsCancellationRequested && tentativa < maxTentativas)
                {
                    // deu timeout local — tenta novamente
                }
                catch (HttpRequestException) when (tentativa < maxTentativas)
                {
                    // falha de rede — tenta novamente
                }

                if (tentativa >= maxTentativas)
                    throw new TimeoutException($"{op}: falhou após {tentativa} tentativas.");

                var jitter = Random.Shared.Next(100, 400);
                var delay = Math.Min(baseDelayMs * (int)Math.Pow(2, tentativa - 1), 10000) + jitter;

                await Task.Delay(delay, ct).ConfigureAwait(false);
                tentativa++;
            }
        }

        /// <summary>
        /// Logs in again with the token stored for the current user and gives the new token to
        /// ApiService, which the upload, download and count calls then use.
        /// </summary>
        private async Task GetAndSetToken()
        {
            try
            {
                var usuario = Program.Usuario ?? throw new InvalidOperationException("Usuário não identificado.");
                var usuarioLogado = await _apiService.Auth.LoginComToken(usuario.TokenAutenticacao) ?? throw new InvalidOperationException("Usuário não autenticado");

                _apiService.SetToken(usuarioLogado.token);
            }
            catch (Exception)
            {
                // A missing user or a refused token ends the session before the exception is
                // thrown again, so the caller stops whatever it was doing.
                await actionLogout();

                throw;
            }
        }
    }
}
