/*
 * Keeps the state behind the screen for the lots set aside for one festa: picking a prenda, typing
 * a lot, saving it, deleting lots and paging through the saved ones. SelecionarPrenda fills
 * PrendaSelecionada and NomePrenda from a picker dialog. Salvar combines them with Lote into a new
 * FestaPrendaSeparada and then clears all three, and SalvarCommand is tied to changes of
 * NomePrenda and Lote. Listing reads 50 lots per page for this festa, sorted by lot; deletion and
 * both paging commands read the page again. EstaCarregando and the paging numbers are plain
 * properties whose change notices are raised by hand.
 */
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Models;
using PrinoZo.Services.Navigation;
using PrinoZo.Views.Prenda.Lista;
using Serilog;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace PrinoZo.Views.Festa.PrendasSeparadas
{
    public class PrendasSeparadasViewModel : ViewModelBase
    {
        /// <summary>
        /// Set to true while a save, delete or search runs, and back to false in each finally
        /// block.
        /// </summary>
        public bool EstaCarregando { get; set; }

        private readonly INavigationService _navigationService;
        private readonly IFestaPrendaSeparadaRepository _festaPrendaSeparadaRepository;
        private readonly IPrendaRepository _prendaRepository;

        private readonly Models.Festa _festa;

        /// <summary>
        /// Both counters change without a notice; BuscarPrendasSeparadas announces them in its
        /// finally block.
        /// </summary>
        public int PaginaAtual { get; set; } = 1;
        public int TotalPaginas { get; set; } = 1;

        public ObservableCollection<FestaPrendaSeparada> Resultados { get; set; } = [];

        public string Titulo = "Prendas Separadas";

        /// <summary>
        /// Kept apart from NomePrenda: that text only shows the choice, while the Id and the entity
        /// stored with the lot come from this field.
        /// </summary>
        public Models.Prenda PrendaSelecionada;

        private string _nomePrenda = "";
        public string NomePrenda
        {
            get => _nomePrenda;
            set { if (_nomePrenda != value) { _nomePrenda = value; OnPropertyChanged(nameof(NomePrenda)); } }
        }
        private string _lote = "";
        public string Lote
        {
            get => _lote;
            set { if (_lote != value) { _lote = value; OnPropertyChanged(nameof(Lote)); } }
        }


        public AsyncRelayCommand SalvarCommand { get; }
        public AsyncRelayCommand ExcluirCommand { get; }

        public AsyncRelayCommand BuscaCommand { get; }
        public AsyncRelayCommand SelecionarPrendaCommand { get; }

        public ICommand ProximaPaginaCommand { get; }
        public ICommand PaginaAnteriorCommand { get; }

        public PrendasSeparadasViewModel(
            IFestaPrendaSeparadaRepository festaPrendaSeparadaRepository,
            IPrendaRepository prendaRepository,
            INavigationService navigationService,
            Models.Festa festa)
        {
            _festaPrendaSeparadaRepository = festaPrendaSeparadaRepository;
            _prendaRepository = prendaRepository;
            _navigationService = navigationService;
            _festa = festa;

            Titulo = "Prendas Separadas - " + festa.Nome;

            SalvarCommand = new AsyncRelayCommand(Salvar, PodeSalvar);
            ExcluirCommand = new AsyncRelayCommand(Excluir);
            SelecionarPrendaCommand = new AsyncRelayCommand(SelecionarPrenda);
            BuscaCommand = new AsyncRelayCommand(BuscarPrendasSeparadas);
            // Moves one page forward and starts a search without awaiting it; on the last page it
            // does nothing. The backward command below works the same way and stops at page 1.
            ProximaPaginaCommand = new RelayCommand(_ =>
            {
                if (PaginaAtual < (TotalPaginas))
                {
                    PaginaAtual++;
                    BuscaCommand.Execute(null);
                }
            });
            PaginaAnteriorCommand = new RelayCommand(_ =>
            {
                if (PaginaAtual > 1)
                {
                    PaginaAtual--;
                    BuscaCommand.Execute(null);
                }
            });

            RegisterCommandForProperty(nameof(NomePrenda), SalvarCommand);
            RegisterCommandForProperty(nameof(Lote), SalvarCommand);
        }

        private async Task SelecionarPrenda(object? _)
        {
            try
            {
                // Opens the prenda list in selection mode, limited to TipoPrenda.Principal; a null
                // result means nothing was picked, and the current choice stays as it was.
                Models.Prenda? EntityResult = await _navigationService.AbrirDialogAsync<Models.Prenda>(() => new PrendaListaView(new PrendaListaViewModel(_prendaRepository, _navigationService), true, TipoPrenda.Principal));
                if (EntityResult == null)
                    return;

                PrendaSelecionada = EntityResult;
                NomePrenda = EntityResult.Nome;
                // Finds the first open PrendasSeparadasView among the application's windows and
                // moves focus to its lot box on the UI thread.
                Application.Current.Dispatcher.Invoke(() => Application.Current.Windows.OfType<PrendasSeparadasView>().FirstOrDefault()?.FocarTxtLote());
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SelecionarPrendaCommand : PrendasSeparadasViewModel");
            }
        }

        private async Task Salvar(object? _)
        {
            try
            {
                // PodeSalvar checks only the two text fields, so the save also stops here when no
                // prenda entity was picked.
                if (PrendaSelecionada == null)
                    return;

                EstaCarregando = true;
                OnPropertyChanged(nameof(EstaCarregando));
                FestaPrendaSeparada Entity = new()
                {
                    Lote = Lote,
                    FestaId = _festa.Id,
                    Festa = _festa,
                    PrendaId = PrendaSelecionada.Id,
                    Prenda = PrendaSelecionada
                };

                await _festaPrendaSeparadaRepository.AdicionarAsync(Entity);
                // The new lot is added to the shown list without a new search, so it sits at the
                // end of the current page, whatever its sort position, until the next read.
                Resultados.Add(Entity);

                // Clearing the inputs disables SalvarCommand again, since Lote and NomePrenda
                // become empty.
                Lote = string.Empty;
                PrendaSelecionada = null;
                NomePrenda = string.Empty;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SalvarCommand : PrendasSeparadasViewModel");
                MessageBox.Show("Não foi possível salvar o lote.", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                EstaCarregando = false;
                OnPropertyChanged(nameof(EstaCarregando));
            }
        }

        private async Task Excluir(object? param)
        {
            try
            {
                if (param is not FestaPrendaSeparada Entity)
                    return;

                var result = MessageBox.Show(
                    $"Tem certeza que deseja excluir o lote '{Entity.Lote}'?",
                    "Confirmar exclusão",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                if (result == MessageBoxResult.No)
                    return;

                EstaCarregando = true;
                OnPropertyChanged(nameof(EstaCarregando));

                // After the removal the page is read again; this can also move back a page when
                // this was the last lot on it.
                await _festaPrendaSeparadaRepository.RemoverAsync(Entity.Id);
                await BuscaCommand.ExecuteAsync(null);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "ExcluirCommand : PrendasSeparadasViewModel");
            }
            finally
            {
                EstaCarregando = false;
                OnPropertyChanged(nameof(EstaCarregando));
            }
        }

        private async Task BuscarPrendasSeparadas(object? _)
        {
            try
            {
                EstaCarregando = true;
                OnPropertyChanged(nameof(EstaCarregando));

                // The list is emptied before the query, so a failed read leaves it empty.
                Resultados.Clear();

                var (items, total) = await _festaPrendaSeparadaRepository.ListarTodosAsync(
                    PaginaAtual,
                    tamanhoPagina: 50,
                    filtro: query =>
                    {
                        // Only this festa's lots are read, ordered by their lot text, 50 at a
                        // time, for the page in PaginaAtual.
                        if (_festa != null)
                            query = query.Where(p => p.FestaId == _festa.Id);
                        return query.OrderBy(p => p.Lote);
                    });

                // No lot still makes one (empty) page.
                TotalPaginas = Math.Max(1, total);
                // Moves back to the last page when deleting empties it, and reads that page
                // instead.
                if (PaginaAtual > TotalPaginas)
                {
                    PaginaAtual = TotalPaginas;
                    // Runs at most once more while the total stays the same, because the page now
                    // fits: on page 3 with a total of 2, it reads page 2.
                    await BuscarPrendasSeparadas(null);
                    return;
                }

                foreach (var item in items)
                    Resultados.Add(item);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "BuscarPrendasSeparadasCommand: PrendasSeparadasViewModel");
            }
            finally
            {
                EstaCarregando = false;
                OnPropertyChanged(nameof(EstaCarregando));
                OnPropertyChanged(nameof(PaginaAtual));
                OnPropertyChanged(nameof(TotalPaginas));
            }
        }

        /// <summary>
        /// Saving needs non-blank text in both the prenda name and the lot; whitespace alone counts
        /// as blank.
        /// </summary>
        private bool PodeSalvar(object? _) => !string.IsNullOrWhiteSpace(NomePrenda) && !string.IsNullOrWhiteSpace(Lote);
    }
}
