/*
 * Central navigation for the WPF shell. It shows pages inside a Frame registered by SetFrame,
 * opens modal dialogs whose result is read back, and has Open methods that each resolve a window
 * type from the service provider and show it modally. NavegarPara needs SetFrame to have run
 * first; AbrirDialogAsync and the Open methods block the calling thread until their window closes.
 */
using System;
using PrinoZo.Models;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using PrinoZo.Views.Configuracao;
using PrinoZo.Views.ContasPagas;
using PrinoZo.Views.ContasReceber;
using PrinoZo.Views.EntregaGado;
using PrinoZo.Views.Festa.Cadastro;
using PrinoZo.Views.Festa.Lista;
using PrinoZo.Views.Festa.PrendasSeparadas;
using PrinoZo.Views.LeiloesRealizados;
using PrinoZo.Views.ListaCaixa;
using PrinoZo.Views.Login;
using PrinoZo.Views.Pessoa.Cadastro;
using PrinoZo.Views.Pessoa.Enderecos;
using PrinoZo.Views.Pessoa.Lista;
using PrinoZo.Views.Pessoa.Telefones;
using PrinoZo.Views.Prenda.Cadastro;
using PrinoZo.Views.Prenda.Lista;
using Microsoft.Extensions.DependencyInjection;

namespace PrinoZo.Services.Navigation
{
    public class NavigationService : INavigationService
    {
        private Frame _frame;
        private readonly IServiceProvider _serviceProvider;

        public NavigationService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Runs synchronously: ShowDialog blocks, so the task is already completed when the caller
        /// gets it. The result comes from a public property named Resultado on the window, found by
        /// reflection.
        /// </summary>
        public Task<T?> AbrirDialogAsync<T>(Func<Window> windowFactory)
        {
            var tcs = new TaskCompletionSource<T?>();
            var win = windowFactory();

            // Owning the dialog to the main window keeps it above that window.
            win.Owner = Application.Current.MainWindow;

            var resultado = win.ShowDialog();
            if (resultado == true)
            {
                var prop = win.GetType().GetProperty("Resultado");
                var valor = prop?.GetValue(win);

                // Yields default(T) when the property is missing, null or of another type. For
                // example, T = Pessoa with a Pessoa in Resultado returns that object.
                if (valor is T t)
                    tcs.SetResult(t);
                else
                    tcs.SetResult(default);
            }
            else
            {
                // Usuário fechou/cancelou
                tcs.SetResult(default);
            }
            return tcs.Task;
        }
        public void SetFrame(Frame frame)
        {
            // Must run before NavegarPara; a later call sends navigation to the new frame instead.
            _frame = frame;
        }

        /// <summary>
        /// Without a parameter, T must be registered in the container. With one, ActivatorUtilities
        /// builds T directly, matching parametro to a constructor parameter of its type and
        /// resolving the rest, so T needn't be registered.
        /// </summary>
        public void NavegarPara<T>(object? parametro = null) where T : Page
        {
            if (_frame == null)
                throw new InvalidOperationException("Frame não inicializado.");

            Page view;

            if (parametro == null)
            {
                view = _serviceProvider.GetRequiredService<T>();
            }
            else
            {
                view = (Page)ActivatorUtilities.CreateInstance(
                    _serviceProvider,
                    typeof(T),
                    parametro
                )!;
            }

            _frame.Navigate(view);
        }

        // Navegação para Pessoa
        public void OpenPessoaCadastro()
        {
            // Each Open method resolves its view and calls ShowDialog, so it returns only after
            // the user closes that window. Whether a new instance comes each time depends on how
            // the view is registered.
            var view = _serviceProvider.GetRequiredService<PessoaCadastroView>();
            view.ShowDialog();
        }

        public void OpenPessoaLista()
        {
            var view = _serviceProvider.GetRequiredService<PessoaListaView>();
            view.ShowDialog();
        }

        public void OpenPessoaTelefones()
        {
            var view = _serviceProvider.GetRequiredService<PessoaTelefonesView>();
            view.ShowDialog();
        }
        public void OpenPessoaEnderecos()
        {
            var view = _serviceProvider.GetRequiredService<PessoaEnderecosView>();
            view.ShowDialog();
        }

        // Navegação para Prenda
        public void OpenPrendaLista()
        {
            var view = _serviceProvider.GetRequiredService<PrendaListaView>();
            view.ShowDialog();
        }

        public void OpenPrendaCadastro()
        {
            var view = _serviceProvider.GetRequiredService<PrendaCadastroView>();
            view.ShowDialog();
        }

        // Navegação para Festa
        public void OpenFestaLista()
        {
            var view = _serviceProvider.GetRequiredService<FestaListaView>();
            view.ShowDialog();
        }

        public void OpenFestaCadastro()
        {
            var view = _serviceProvider.GetRequiredService<FestaCadastroView>();
            view.ShowDialog();

        }

        public void OpenPrendasSeparadas()
        {
            var view = _serviceProvider.GetRequiredService<PrendasSeparadasView>();
            view.ShowDialog();
        }

        // Navegação para Outros
        public void OpenLeiloesRealizados()
        {
            var view = _serviceProvider.GetRequiredService<LeiloesRealizadosView>();
            view.ShowDialog();
        }

        public void OpenEntregaGado()
        {
            var view = _serviceProvider.GetRequiredService<EntregaGadoView>();
            view.ShowDialog();
        }

        public void OpenContasReceber()
        {
            var view = _serviceProvider.GetRequiredService<ContasReceberView>();
            view.ShowDialog();
        }

        public void OpenContasPagas()
        {
            var view = _serviceProvider.GetRequiredService<ContasPagasView>();
            view.ShowDialog();
        }

        public void OpenConfiguracoesSistema()
        {
            var view = _serviceProvider.GetRequiredService<ConfiguracaoView>();
            view.ShowDialog();
        }

        public void OpenLogin()
        {
            var view = _serviceProvider.GetRequiredService<LoginView>();
            view.ShowDialog();
        }

        // Método para Caixa com método GET requerido
        public void OpenCaixas()
        {
            // Like the other Open methods, this blocks until the window closes.
            var view = _serviceProvider.GetRequiredService<ListaCaixaView>();
            view.ShowDialog();
        }
    }
}
