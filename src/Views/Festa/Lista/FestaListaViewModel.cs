/*
 * Lists festivals in pages of 50, sorted by name. Non-admin users see only the festivals they
 * created, and a name filter narrows the list further. Buscar clears and refills Resultados, keeps
 * PaginaAtual within range, and raises the notifications for the paging properties. Deleting,
 * editing and opening prendas separadas each check that the user is an admin or the festival's
 * creator. A delete reloads the list afterwards. A save from the form replaces the grid with the
 * saved festival and sets the filter to its name.
 */
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Models;
using PrinoZo.Services.Navigation;
using PrinoZo.Views.Festa.Cadastro;
using PrinoZo.Views.Festa.PrendasSeparadas;
using Microsoft.EntityFrameworkCore;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace PrinoZo.Views.Festa.Lista
{
    public class FestaListaViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IFestaRepository _festaRepository;
        private readonly IPrendaRepository _prendaRepository;
        private readonly IFestaPrendaSeparadaRepository _festaPrendaSeparadaRepository;

        /// <summary>
        /// Cleared and refilled in place rather than replaced, so the bound grid keeps the same
        /// collection instance.
        /// </summary>
        public ObservableCollection<Models.Festa> Resultados { get; set; } = new ObservableCollection<Models.Festa>();
        /// <summary>
        /// Raises no notification itself. AbrirCadastro raises it by hand when it changes the
        /// filter.
        /// </summary>
        public string FiltroNome { get; set; } = string.Empty;
        public bool EstaCarregando { get; set; } = false;

        public AsyncRelayCommand BuscarCommand { get; }
        public AsyncRelayCommand AbrirPrendasSeparadasCommand { get; }

        /// <summary>
        /// One-based page number. Changes are announced in Buscar's finally block or in
        /// AbrirCadastro.
        /// </summary>
        public int PaginaAtual { get; set; } = 1;
        public int TotalPaginas { get; set; } = 1;

        public ICommand ProximaPaginaCommand { get; }
        public ICommand PaginaAnteriorCommand { get; }
        public ICommand ExcluirCommand { get; }
        public ICommand OpenCadastroCommand { get; }

        public FestaListaViewModel(IFestaRepository festaRepository, IFestaPrendaSeparadaRepository festaPrendaSeparadaRepository , IPrendaRepository prendaRepository, INavigationService navigationService)
        {
            _festaRepository = festaRepository;
            _festaPrendaSeparadaRepository = festaPrendaSeparadaRepository;
            _prendaRepository = prendaRepository;
            _navigationService = navigationService;

            BuscarCommand = new AsyncRelayCommand(Buscar);

            // Moves only while a next page exists, then starts the reload through Execute without
            // awaiting it.
            ProximaPaginaCommand = new RelayCommand(_ =>
            {
                if (PaginaAtual < TotalPaginas)
                {
                    PaginaAtual++;
                    BuscarCommand.Execute(null);
                }
            });

            PaginaAnteriorCommand = new RelayCommand(_ =>
            {
                if (PaginaAtual > 1)
                {
                    PaginaAtual--;
                    BuscarCommand.Execute(null);
                }
            });

            // A parameter that is not a Festa becomes null, which AbrirCadastro treats as creating
            // a new festival.
            OpenCadastroCommand = new AsyncRelayCommand(p =>AbrirCadastro(p as Models.Festa));
            AbrirPrendasSeparadasCommand = new AsyncRelayCommand(p => AbrirPrendasSeparadas(p as Models.Festa));
            ExcluirCommand = new AsyncRelayCommand(Excluir);
        }

        /// <summary>
        /// Returns silently when there is no festival, no logged-in user, or a non-admin user who
        /// did not create it. The dialog's result is ignored.
        /// </summary>
        public async Task AbrirPrendasSeparadas(Models.Festa festa)
        {
            if (festa == null)
                return;

            Terminal? usuarioLogado = Program.Usuario;
            if (usuarioLogado == null)
                return;

            Models.Festa festaSelecionada = festa;


            if (!usuarioLogado.IsAdmin && usuarioLogado.Id != festaSelecionada.CreatedBy)
                return;

            
           await _navigationService.AbrirDialogAsync<Models.Festa>(() => new PrendasSeparadasView(new PrendasSeparadasViewModel(_festaPrendaSeparadaRepository,_prendaRepository,_navigationService,festaSelecionada)));
        }

        /// <summary>
        /// The list is cleared before the user check, so with no logged-in user the grid is left
        /// empty.
        /// </summary>
        public async Task Buscar(object b)
        {
            try
            {
                EstaCarregando = true;
                OnPropertyChanged("EstaCarregando");

                Resultados.Clear();
                Terminal? usuario = Program.Usuario;
                if (usuario == null) return;

                // Requests page PaginaAtual with 50 rows. The callback shapes the query:
                // non-admins get only their own rows, and a filter matches names containing the
                // text as a LIKE pattern. Any % or _ typed in the filter therefore works as a
                // wildcard.
                var (items, totalPaginas) = await _festaRepository.ListarTodosAsync(PaginaAtual, 50, query =>
                {
                    if (!usuario.IsAdmin)
                        query = query.Where(e => e.CreatedBy == usuario.Id);

                    if (!string.IsNullOrWhiteSpace(FiltroNome))
                    {
                        string filtro = "%" + FiltroNome + "%";
                        query = query.Where(p => EF.Functions.Like(p.Nome, filtro));
                    }

                    // Ordering by name keeps the page contents consistent from one request to the
                    // next.
                    return query.OrderBy(p => p.Nome);
                });

                // No festival still makes one (empty) page.
                TotalPaginas = Math.Max(1, totalPaginas);
                // Clamps the page after the list shrinks. For example, if the user was on page 3
                // and a delete leaves 2 pages, PaginaAtual becomes 2 and page 2 is read instead.
                if (PaginaAtual > TotalPaginas)
                {
                    PaginaAtual = TotalPaginas;
                    // Repeats the search for the clamped page. That nested call fills Resultados,
                    // and this call returns without adding its own out-of-range rows.
                    await Buscar(b);
                    return;
                }
            

                foreach (var item in items)
                    Resultados.Add(item);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "BuscarCommand: FestaListaViewModel");
            }
            finally
            {
                // Runs even after an error, so the busy flag and the page labels are refreshed
                // every time.
                EstaCarregando = false;
                OnPropertyChanged("EstaCarregando");
                OnPropertyChanged(nameof(PaginaAtual));
                OnPropertyChanged(nameof(TotalPaginas));
            }
        }

        /// <summary>
        /// Silently ignores a parameter that is not a festival and a user who is neither an admin
        /// nor the creator. A No answer in the confirmation box cancels the delete.
        /// </summary>
        private async Task Excluir(object param)
        {
            try
            {
            
                if (param is not Models.Festa festa)
                    return;

                Terminal? usuario = Program.Usuario;
                if (usuario == null || (!usuario.IsAdmin && usuario.Id != festa.CreatedBy))
                    return;


                if (MessageBox.Show("Tem certeza que deseja excluir " + festa.Nome + "?",
                                    "Confirmar exclusão",
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Warning) == MessageBoxResult.No)
                    return;

                EstaCarregando = true;
                OnPropertyChanged("EstaCarregando");

                // Awaiting the reload keeps the delete and the refresh in order. EstaCarregando is
                // reset by Buscar's finally block, or by the catch below when the delete fails.
                await _festaRepository.RemoverAsync(festa.Id);
                // The reload clamps PaginaAtual if this delete emptied the last page.
                await BuscarCommand.ExecuteAsync(null);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "ExcluirCommand: FestaListaViewModel");
                EstaCarregando = false;
                OnPropertyChanged("EstaCarregando");
            }
        }

        /// <summary>
        /// Any logged-in user may create a festival. Editing is limited to admins and the
        /// festival's creator. A null result means the dialog closed without saving, and the grid
        /// is left as it was.
        /// </summary>
        public async Task AbrirCadastro(Models.Festa? festa = null)
        {
            try
            {
                Terminal? usuario = Program.Usuario;
                if (usuario == null || (festa != null && !usuario.IsAdmin && usuario.Id != festa.CreatedBy))
                    return;

                var resultado =  await _navigationService.AbrirDialogAsync<Models.Festa>(() => new FestaCadastroView(new FestaCadastroViewModel(_festaRepository, festa)));
                if (resultado == null)
                    return;

                // ← garante que o item que acabou de ser salvo apareça no grid
                FiltroNome = resultado.Nome;
                OnPropertyChanged(nameof(FiltroNome));
                // Shows only the saved festival instead of querying again. The page counters are
                // reset to 1 of 1. The next search uses the saved name as the filter.
                Resultados.Clear();
                Resultados.Add(resultado);
                PaginaAtual = 1;
                TotalPaginas = 1;
                OnPropertyChanged(nameof(PaginaAtual));
                OnPropertyChanged(nameof(TotalPaginas));
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "AbrirCadastroCommand: FestaListaViewModel");
            }
        }
    }
}
