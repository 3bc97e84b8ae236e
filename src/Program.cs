/*
 * Starts the desktop application. It shows a splash window, makes sure the local configuration
 * store exists and reads the SQL Server connection string from it. If that string is blank, or the
 * Serilog sink for that database cannot be built, a bare App instance runs only the initial
 * configuration window and Main returns. Otherwise it loads the two printer names into static
 * properties and builds a generic host that registers the EF Core context factory, repositories,
 * views, view models and shared services. It then applies pending migrations, sets the saved theme
 * and runs the container-built MainWindow until shutdown. Failures on that path are logged as
 * fatal and rethrown, and the finally block flushes the log.
 */
using PrinoZo.Data;
using PrinoZo.Data.Repositories.Implementations;
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Models;
using PrinoZo.Services.Api;
using PrinoZo.Services.Navigation;
using PrinoZo.Services.Printing;
using PrinoZo.Views._Pages.FestaLeiloes;
using PrinoZo.Views._Pages.HomePage;
using PrinoZo.Views._Pages.Leilao;
using PrinoZo.Views.Pessoa.Cadastro;
using PrinoZo.Views.Pessoa.Enderecos;
using PrinoZo.Views.Pessoa.Lista;
using PrinoZo.Views.Pessoa.Telefones;
using PrinoZo.Views.Prenda.Cadastro;
using PrinoZo.Views.Prenda.Lista;
using PrinoZo.Views.Components.SideMenu;
using PrinoZo.Views.Configuracao;
using PrinoZo.Views.ContasReceber;
using PrinoZo.Views.EntregaGado;
using PrinoZo.Views.Festa.Cadastro;
using PrinoZo.Views.Festa.Lista;
using PrinoZo.Views.Festa.PrendasSeparadas;
using PrinoZo.Views.ListaCaixa;
using PrinoZo.Views.Login;
using PrinoZo.Views.MainWindow;
using PrinoZo.Views.Senha;
using PrinoZo.Views.LeiloesRealizados;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using System.Drawing.Printing;
using System.Windows;   
using System;
using System.Threading.Tasks;

namespace PrinoZo
{
    public static class Program
    {
        /// <summary>
        /// Process-wide printer names, filled once at startup from the ImpressoraTermica and
        /// ImpressoraA4 system settings; each stays null when its setting or its Valor is missing.
        /// </summary>
        public static string ImpressoraTermica { get; set; }
        public static string ImpressoraA4 { get; set; }
        public static Terminal Usuario { get; set; }

        /// <summary>
        /// WPF windows and the dispatcher require the entry thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // The splash is shown before any App exists so that it stays visible during the
            // configuration and database work; it is closed on the configuration path or just
            // after MainWindow is shown.
            var splash = new Views.SplashScreen();
            splash.Show();

            // This must run before the connection string and settings reads below, which depend on
            // the configuration store.
            ConfigDbContext.CriarSeNaoExistir();

            var connStr = ConfigDbContext.ObterConnectionStringSQLServer();

            // A blank or whitespace-only string is treated as a first run. In the else branch a
            // thread-pool Task.Run is blocked on until both printer settings are read, so the
            // static printer properties are set before the host and main window are built.
            if (string.IsNullOrWhiteSpace(connStr))
            {
                splash.Close();

                // This App instance hosts only the configuration window. Run blocks until that
                // application shuts down, and the return then skips the logger, host and
                // migrations for this launch.
                var appPrimeiro = new App();
                appPrimeiro.InitializeComponent();
                // The saved theme preference is not read on this path, so the light theme is
                // applied directly.
                ThemeService.AplicarTemaClaro();

                new Views.ConfiguracaoInicial.ConfiguracaoView().Show();
                appPrimeiro.Run();
                return;
            }
            else
            {
                (ImpressoraTermica, ImpressoraA4) = Task.Run(async () =>
                  await CarregarImpressorasAsync()).GetAwaiter().GetResult();
            }


            // Configura Serilog para SQL Server
            try
            {
                // Errors are logged into the same database as the application data, and the
                // LogDeErros table is created if it is absent.
                Log.Logger = new LoggerConfiguration()
                    .WriteTo.MSSqlServer(connectionString: connStr, sinkOptions: new Serilog.Sinks.MSSqlServer.MSSqlServerSinkOptions
                    {
                        TableName = "LogDeErros",
                        AutoCreateSqlTable = true
                    })
                    .CreateLogger();
            }
            catch (Exception)
            {
                // Any exception while building the logger is reported as a connection problem and
                // leads to the same configuration-only fallback as a blank connection string.
                MessageBox.Show(
                    "Falha ao conectar ao banco de dados.\nVerifique se as configurações de conexão estão corretas e se o servidor está em execução.",
                    "Atenção",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);

                splash.Close();

                var appPrimeiro = new App();
                appPrimeiro.InitializeComponent();
                ThemeService.AplicarTemaClaro();

                new Views.ConfiguracaoInicial.ConfiguracaoView().Show();
                appPrimeiro.Run();
                return;
            }

            try
            {
                // CreateDefaultBuilder also loads configuration from appsettings files,
                // environment variables and the command-line args. The context factory is a
                // singleton, so consumers create their own short-lived AppDbContext instances.
                // Repositories are scoped, views and view models are transient so that each
                // resolution builds a fresh instance, and navigation, the API client and the print
                // queue are singletons shared by all consumers.
                var host = Host.CreateDefaultBuilder(args)
                    .ConfigureServices(services =>
                    {
                        // Configure Entity Framework DbContext with SQL Server
                        services.AddDbContextFactory<AppDbContext>(options =>
                            options.UseSqlServer(connStr), ServiceLifetime.Singleton);

                        // Register repositories
                        services.AddScoped<IPessoaRepository, PessoaRepository>();
                        services.AddScoped<IPessoaEnderecoRepository, PessoaEnderecoRepository>();
                        services.AddScoped<IPessoaTelefoneRepository, PessoaTelefoneRepository>();
                        services.AddScoped<IFestaRepository, FestaRepository>();
                        services.AddScoped<IPrendaRepository, PrendaRepository>();
                        services.AddScoped<IEntregaGadoRepository, EntregaGadoRepository>();
                        services.AddScoped<IFestaPrendaSeparadaRepository, FestaPrendaSeparadaRepository>();
                        services.AddScoped<IFestaLeilaoRepository, FestaLeilaoRepository>();
                        services.AddScoped<IFestaCaixaRepository, FestaCaixaRepository>();
                        services.AddScoped<IContaReceberRepository, ContaReceberRepository>();
                        services.AddScoped<IContaReceberHistoricoRepository, ContaReceberHistoricoRepository>();
                        services.AddScoped<IUsuarioLogadoRepository, UsuarioLogadoRepository>();
                        services.AddScoped<ILogAlteracoesRepository, LogAlteracoesRepository>();


                        services.AddScoped<IControleSincronizacaoRepository, ControleSincronizacaoRepository>();

                        services.AddTransient<MainWindowViewModel>();
                        services.AddTransient<MainWindow>();

                        services.AddTransient<SideMenuViewModel>();
                        services.AddTransient<SideMenuView>();

                        services.AddTransient<PessoaListaView>();
                        services.AddTransient<PessoaListaViewModel>();
                        services.AddTransient<PessoaCadastroView>();
                        services.AddTransient<PessoaCadastroViewModel>();
                        services.AddTransient<PessoaTelefonesView>();
                        services.AddTransient<PessoaTelefonesViewModel>();
                        services.AddTransient<PessoaEnderecosView>();
                        services.AddTransient<PessoaEnderecosViewModel>();

                        services.AddTransient<PrendaListaView>();
                        services.AddTransient<PrendaListaViewModel>();
                        services.AddTransient<PrendaCadastroView>();
                        services.AddTransient<PrendaCadastroViewModel>();

                        services.AddTransient<FestaListaView>();
                        services.AddTransient<FestaListaViewModel>();
                        services.AddTransient<FestaCadastroView>();
                        services.AddTransient<FestaCadastroViewModel>();
                        services.AddTransient<PrendasSeparadasView>();
                        services.AddTransient<PrendasSeparadasViewModel>();

                        services.AddTransient<HomePageView>();
                        services.AddTransient<HomePageViewModel>();
                        services.AddTransient<FestaLeiloesView>();
                        services.AddTransient<FestaLeiloesViewModel>();
                        services.AddTransient<LeilaoView>();
                        services.AddTransient<LeilaoViewModel>();
                        services.AddTransient<ContasReceberView>();
                        services.AddTransient<ContasReceberViewModel>();
                        services.AddTransient<Views.ContasPagas.ContasPagasView>();
                        services.AddTransient<Views.ContasPagas.ContasPagasViewModel>();

                        services.AddTransient<LoginView>();
                        services.AddTransient<LoginViewModel>();

                        // Configuracao
                        services.AddTransient<ConfiguracaoView>();
                        services.AddTransient<ConfiguracaoViewModel>();

                        services.AddTransient<LeiloesRealizadosView>();
                        services.AddTransient<LeiloesRealizadosViewModel>();

                        services.AddTransient<EntregaGadoView>();
                        services.AddTransient<EntregaGadoViewModel>();

                        services.AddTransient<ListaCaixaView>();
                        services.AddTransient<ListaCaixaViewModel>();

                        services.AddTransient<SenhaView>();
                        services.AddTransient<SenhaViewModel>();

                        services.AddSingleton<INavigationService, NavigationService>();
                        services.AddSingleton<ApiService>();
                        services.AddSingleton<IPrintQueue, PrintQueue>();

                    })
                    .Build();

                // The sync server's address is a setting (ApiBaseUrl, as an argument or an environment
                // variable); it must be set before ApiService is first created.
                ApiConfig.BaseUrl = host.Services.GetRequiredService<IConfiguration>()["ApiBaseUrl"] ?? ApiConfig.BaseUrl;

                // Configure global exception logging
                AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                {
                    // Only Exception objects are logged; the handler records the error but does
                    // not stop the process from terminating.
                    if (e.ExceptionObject is Exception ex)
                    {
                        Log.Error(ex, "Erro não tratado no domínio");
                    }
                };

                // Ensure database is created and migrations are applied
                using (var context = host.Services.GetRequiredService<IDbContextFactory<AppDbContext>>().CreateDbContext())
                {
                    // The context comes from the same factory the app uses and is disposed right
                    // after, so the schema is current before any view queries it.
                    context.Database.Migrate(); // This will create the database and apply any pending migrations
                }

                // The App is created only after the host is built, so its resources and the theme
                // exist before MainWindow is resolved.
                var app = new App();
                app.InitializeComponent();

                // Aplica tema salvo antes de exibir o MainWindow
                if (ConfigDbContext.ObterTemaPreferido() == "escuro")
                    ThemeService.AplicarTemaEscuro();
                else
                    ThemeService.AplicarTemaClaro();

                // Resolving MainWindow through the container lets its constructor dependencies,
                // such as MainWindowViewModel, be injected.
                var mainWindow = host.Services.GetRequiredService<MainWindow>();
                mainWindow.Show();

                // The splash closes only after the main window is visible, so the screen never
                // shows neither window.
                splash.Close();

                // Run blocks until the application shuts down; only then does the finally block
                // flush the log.
                app.Run();
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown, and because the finally block flushes the
                // log, this entry is written before the exception leaves Main.
                Log.Fatal(ex, "Erro fatal durante a inicialização do aplicativo");
                throw;
            }
            finally
            {
                Log.CloseAndFlush();
            }
        }


        /// <summary>
        /// Both settings lookups are started before either is awaited, so they run concurrently.
        /// The awaits after WhenAll only unwrap results that are already complete, and an exception
        /// from either lookup surfaces through WhenAll to the blocking GetResult in Main.
        /// </summary>
        private static async Task<(string ImpressoraTermica, string ImpressoraA4)> CarregarImpressorasAsync()
        {
            // Dispara as tarefas simultaneamente
            var impressoraTermicaTask = ConfigDbContext.ObterConfiguracaoSistema("ImpressoraTermica");
            var impressoraA4Task = ConfigDbContext.ObterConfiguracaoSistema("ImpressoraA4");

            await Task.WhenAll(impressoraTermicaTask, impressoraA4Task);

            var termicaConfig = await impressoraTermicaTask;
            var termicaVal = termicaConfig?.Valor;

            var a4Config = await impressoraA4Task;
            var a4Val = a4Config?.Valor;

            return (termicaVal, a4Val);
        }
    }
}
