/*
 * Lists prizes in pages of 50, filtered by name and optionally by type, and lets the user create,
 * edit or delete one. In selection mode the user instead picks one, which is returned as the
 * window's dialog result. The window passes double-clicks and the Novo button to
 * PrendaListaViewModel.AbrirCadastro, and the view model owns the page counters and the Resultados
 * collection that the XAML binds to. A first search runs once the window has loaded.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Models;
using PrinoZo.Services.Navigation;
using PrinoZo.Views.Prenda.Cadastro;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace PrinoZo.Views.Prenda.Lista
{
    public partial class PrendaListaView : Window
    {
        public Models.Prenda Resultado { get; private set; }
        private bool _isSelecaoPrenda;
        public PrendaListaView(PrendaListaViewModel viewModel, bool IsSelecaoPrenda = false, TipoPrenda? tipo = null)
        {
            InitializeComponent();
            DataContext = viewModel;
            _isSelecaoPrenda = IsSelecaoPrenda;

            // The type restriction is copied into the view model inside Loaded, just before the
            // first search, so that search already filters by it.
            Loaded += async (_, _) =>
            {
                viewModel.TipoPrenda = tipo;
                if (viewModel.BuscarCommand.CanExecute(null))
                    await viewModel.BuscarCommand.ExecuteAsync(null);
            };
        }
        private void myBorder_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Border border)
            {
                border.SizeChanged += AtualizarClip;
                AtualizarClip(border, null);
            }
        }

        private void AtualizarClip(object sender, SizeChangedEventArgs e)
        {
            if (sender is Border border)
            {
                double radius = border.CornerRadius.TopLeft;

                border.Clip = new System.Windows.Media.RectangleGeometry
                {
                    Rect = new Rect(0, 0, border.ActualWidth, border.ActualHeight),
                    RadiusX = radius,
                    RadiusY = radius
                };
            }
        }

        /// <summary>
        /// In selection mode a double-clicked item closes the window as the chosen result.
        /// Otherwise the item opens for editing, which AbrirCadastro silently refuses for a user
        /// who is neither an admin nor its creator.
        /// </summary>
        private async void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is System.Windows.Controls.ListView listView)
            {
                if (listView.SelectedItem is Models.Prenda prenda)
                {
                    if(_isSelecaoPrenda)
                    {
                        Resultado = prenda;
                        DialogResult = true;
                        Close();
                    }
                    else
                    {
                        var viewModel = DataContext as PrendaListaViewModel;
                        if (viewModel != null)
                            await viewModel.AbrirCadastro(prenda);
                    }
                }
            }
        }

        /// <summary>
        /// "Novo": in selection mode the prize just saved is returned as the choice.
        /// </summary>
        private async void Novo_Click(object sender, RoutedEventArgs e)
        {
            // The conditions short-circuit left to right, so the dialog opens in both modes, but
            // the window closes only when a saved item came back and selection mode is on.
            if (DataContext is PrendaListaViewModel viewModel && await viewModel.AbrirCadastro() is Models.Prenda prenda && _isSelecaoPrenda)
            {
                Resultado = prenda;
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Gives the third column a fixed 100 units and splits the rest of the width, after a
        /// scrollbar allowance, 80/20 between the first two. E.g. with 600 units left after the
        /// scrollbar, the columns get 400, 100 and 100.
        /// </summary>
        private void PrendasListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var listView = (System.Windows.Controls.ListView)sender;
            var gridView = (GridView)listView.View;

            double largura = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;

            double colNome = 0.8;
            double colOutra = 0.2;

            gridView.Columns[0].Width = (largura - 100) * colNome;
            gridView.Columns[1].Width = (largura - 100) * colOutra;
            gridView.Columns[2].Width = 100;
        }
    }



    /// <summary>
    /// FiltroNome and TipoPrenda feed the query, PaginaAtual and TotalPaginas drive paging, and
    /// EstaCarregando is raised while a search or delete runs. These are plain auto-properties, so
    /// each change is announced by an explicit OnPropertyChanged call.
    /// </summary>
    public class PrendaListaViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IPrendaRepository _prendaRepository;
        public ObservableCollection<Models.Prenda> Resultados { get; set; } = [];
        public string FiltroNome { get; set; } = string.Empty;
        public TipoPrenda? TipoPrenda;
        public int PaginaAtual { get; set; } = 1;
        public int TotalPaginas { get; set; } = 1;
        public bool EstaCarregando { get; set; } = false;

        public AsyncRelayCommand BuscarCommand { get; }
        public ICommand ProximaPaginaCommand { get; }
        public ICommand PaginaAnteriorCommand { get; }
        public ICommand ExcluirCommand { get; }
        public ICommand OpenCadastroCommand { get; }

        public PrendaListaViewModel(IPrendaRepository prendaRepository, INavigationService navigationService)
        {
            _navigationService = navigationService;
            _prendaRepository = prendaRepository;

            BuscarCommand = new AsyncRelayCommand(Buscar);

            // Both paging commands keep the page within 1..TotalPaginas and start a new search
            // without awaiting it. At either end they do nothing.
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
            
            OpenCadastroCommand = new AsyncRelayCommand(async p => await AbrirCadastro(p as Models.Prenda));
            ExcluirCommand = new AsyncRelayCommand(Excluir);
        }

        /// <summary>
        /// With no prenda, any signed-in user gets an empty form. With a prenda, only an admin or
        /// its creator may edit it; anyone else gets null and no dialog. After a save, the list is
        /// narrowed to the saved item alone, with the filter set to its name and the pages reset to
        /// 1, without querying the repository. Errors are logged and yield null.
        /// </summary>
        public async Task<Models.Prenda?> AbrirCadastro(Models.Prenda? prenda = null)
        {
            try
            {
                var usuario = Program.Usuario;
                if (usuario == null || (prenda != null && !usuario.IsAdmin && !(usuario.Id == prenda.CreatedBy)))
                    return null;

                var novo = await _navigationService.AbrirDialogAsync<Models.Prenda>(() =>
                {
                    var viewModel = new PrendaCadastroViewModel(_prendaRepository, prenda);
                    return new PrendaCadastroView(viewModel);
                });

                if (novo == null) return null;

                FiltroNome = novo.Nome;
                OnPropertyChanged(nameof(FiltroNome));

                Resultados.Clear();
                Resultados.Add(novo);
                PaginaAtual = 1;
                TotalPaginas = 1;
                OnPropertyChanged(nameof(PaginaAtual));
                OnPropertyChanged(nameof(TotalPaginas));
                return novo;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "AbrirCadastroCommand: PrendaListaViewModel");
                return null;
            }
        }

        private async Task Buscar(object? _)
        {
            try
            {
                EstaCarregando = true;
                OnPropertyChanged(nameof(EstaCarregando));

                Resultados.Clear();
                // Requests page PaginaAtual with 50 items. The callback adds a LIKE match anywhere
                // in the name when a filter is typed and a type match when one is set, then orders
                // by name.
                var (prendas, total) = await _prendaRepository.ListarTodosAsync(PaginaAtual, 50, query =>
                {
                    if (!string.IsNullOrWhiteSpace(FiltroNome))
                    {
                        string filtro = $"%{FiltroNome}%";
                        query = query.Where(p => EF.Functions.Like(p.Nome, filtro));
                    }

                    if (TipoPrenda.HasValue)
                        query = query.Where(p => p.Tipo == TipoPrenda.Value);

                    return query.OrderBy(p => p.Nome);
                });

                // Rounds up and keeps at least one page: 120 items give ceil(2.4) = 3 pages, and 0
                // items give 1.
                TotalPaginas = Math.Max(1, (int)Math.Ceiling(total / 50.0));
                // Moves the page back when deleting or filtering leaves fewer pages than before, and
                // reads that page instead.
                if (PaginaAtual > TotalPaginas)
                {
                    PaginaAtual = TotalPaginas;
                    await Buscar(null);
                    return;
                }

                foreach (var p in prendas)
                    Resultados.Add(p);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "BuscarCommand: PrendaListaViewModel");
            }
            finally
            {
                // Runs on the normal path, the error path and the step-back path, so the loading
                // flag is always cleared and the page labels are refreshed.
                EstaCarregando = false;
                OnPropertyChanged(nameof(EstaCarregando));
                OnPropertyChanged(nameof(PaginaAtual));
                OnPropertyChanged(nameof(TotalPaginas));
            }
        }

        /// <summary>
        /// Deletes only for an admin or the item's creator, and only after the user confirms. The
        /// search that follows re-reads the current page, steps back if the deletion emptied the
        /// last page, and clears EstaCarregando in its finally.
        /// </summary>
        private async Task Excluir(object? param)
        {
            try
            {
                if (param is not Models.Prenda prenda) return;

                var usuario = Program.Usuario;
                if (usuario == null || (!usuario.IsAdmin && !(usuario.Id == prenda.CreatedBy)))
                    return;

                var result = MessageBox.Show(
                    $"Tem certeza que deseja excluir {prenda.Nome}?",
                    "Confirmar exclusão",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning
                );

                if (result == MessageBoxResult.No) return;

                EstaCarregando = true;
                OnPropertyChanged(nameof(EstaCarregando));

                await _prendaRepository.RemoverAsync(prenda.Id);
                await BuscarCommand.ExecuteAsync(null);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "ExcluirCommand: PrendaListaViewModel");
            }
        }
    }
}
