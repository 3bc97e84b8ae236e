/*
 * View model of the start page. It searches, one page of 50 at a time, for festas running today,
 * and it opens the auction page for a chosen festa. The search reads the user from
 * Program.Usuario, shows non-admins only the festas they created, filters by name when one is
 * given and orders by name. Results replace the contents of Resultados, and the finally block
 * raises change notifications for EstaCarregando, PaginaAtual and TotalPaginas. Most repositories
 * are held only to be passed into each new FestaLeiloesViewModel.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PrinoZo.Data;
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Models;
using PrinoZo.Services.Navigation;
using PrinoZo.Views._Pages.FestaLeiloes;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace PrinoZo.Views._Pages.HomePage;

public class HomePageViewModel : ViewModelBase
{
    private readonly INavigationService _navigationService;
    private readonly IFestaRepository _festaRepository;
    private readonly IFestaPrendaSeparadaRepository _festaPrendaSeparadaRepository;
    private readonly IFestaLeilaoRepository _festaLeilaoRepository;
    private readonly IFestaCaixaRepository _festaCaixaRepository;
    private readonly IPessoaRepository _pessoaRepository;
    private readonly IPessoaTelefoneRepository _pessoaTelefoneRepository;
    private readonly IPessoaEnderecoRepository _pessoaEnderecoRepository;
    private readonly IContaReceberRepository _contaReceberRepository;
    private readonly IContaReceberHistoricoRepository _contaReceberHistoricoRepository;
    private readonly IPrendaRepository _prendaRepository;
    private readonly IUsuarioLogadoRepository _usuarioLogadoRepository;
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory;

    public bool EstaCarregando { get; set; }

    public AsyncRelayCommand BuscarCommand { get; }
    public RelayCommand AbrirLeilaoCommand { get; }

    public string FiltroNome { get; set; } = string.Empty;
    public int PaginaAtual { get; set; } = 1;
    public int TotalPaginas { get; set; } = 1;

    public ObservableCollection<Models.Festa> Resultados { get; set; } = new();

    public HomePageViewModel(INavigationService navigationService, IFestaRepository festaRepository, IFestaPrendaSeparadaRepository festaPrendaSeparadaRepository, IFestaLeilaoRepository festaLeilaoRepository, IFestaCaixaRepository festaCaixaRepository, IPessoaRepository pessoaRepository, IPessoaTelefoneRepository pessoaTelefoneRepository, IPessoaEnderecoRepository pessoaEnderecoRepository, IContaReceberRepository contaReceberRepository, IContaReceberHistoricoRepository contaReceberHistoricoRepository, IPrendaRepository prendaRepository, IUsuarioLogadoRepository usuarioLogadoRepository, IDbContextFactory<AppDbContext> dbContextFactory)
    {
        _navigationService = navigationService;
        _festaRepository = festaRepository;
        _festaLeilaoRepository = festaLeilaoRepository;
        _festaCaixaRepository = festaCaixaRepository;
        _pessoaRepository = pessoaRepository;
        _pessoaTelefoneRepository = pessoaTelefoneRepository;
        _pessoaEnderecoRepository = pessoaEnderecoRepository;
        _contaReceberRepository = contaReceberRepository;
        _contaReceberHistoricoRepository = contaReceberHistoricoRepository;
        _prendaRepository = prendaRepository;
        _usuarioLogadoRepository = usuarioLogadoRepository;
        _dbContextFactory = dbContextFactory;
        _festaPrendaSeparadaRepository = festaPrendaSeparadaRepository;

        BuscarCommand = new AsyncRelayCommand(Buscar);
        // A parameter that is not a Festa becomes null, which AbrirLeilao ignores.
        AbrirLeilaoCommand = new RelayCommand(p => AbrirLeilao(p as Models.Festa));
    }

    /// <summary>
    /// Builds a new FestaLeiloesViewModel for each call from the shared dependencies and the chosen
    /// festa, then navigates to it. Errors are logged and not rethrown.
    /// </summary>
    private void AbrirLeilao(Models.Festa? festa)
    {
        try
        {
            if (festa == null) return;

            var festaLeiloesViewModel = new FestaLeiloesViewModel(_navigationService, _festaPrendaSeparadaRepository, _festaLeilaoRepository, _festaCaixaRepository, _pessoaRepository, _pessoaTelefoneRepository, _pessoaEnderecoRepository, _contaReceberRepository, _contaReceberHistoricoRepository, _prendaRepository, _usuarioLogadoRepository, _dbContextFactory, festa);
            _navigationService.NavegarPara<FestaLeiloesView>(festaLeiloesViewModel);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "AbrirLeilaoCommand: HomePageViewModel");
        }
    }

    /// <summary>
    /// Loads the page PaginaAtual, or does nothing when no user is logged in.
    /// </summary>
    private async Task Buscar(object? arg)
    {
        try
        {
            var usuario = Program.Usuario;
            if (usuario == null) return;

            EstaCarregando = true;
            OnPropertyChanged(nameof(EstaCarregando));

            // The list is cleared before the query, so a failed query leaves it empty instead of
            // stale.
            Resultados.Clear();

            // Both bounds are midnight today. A festa matches when DataInicio is at or before
            // 00:00 today and DataTermino is at or after it. A festa starting later today with a
            // time part is left out.
            var dataHojeInicio = DateTime.Today;
            var dataHojeFim = DateTime.Today;

            var (festas, totalPaginas) = await _festaRepository.ListarTodosAsync(PaginaAtual, 50, query =>
            {
                query = query.Where(e => dataHojeInicio >= e.DataInicio && dataHojeFim <= e.DataTermino);

                if (!usuario.IsAdmin)
                {
                    query = query.Where(e => e.CreatedBy == usuario.Id);
                }

                if (!string.IsNullOrWhiteSpace(FiltroNome))
                {
                    // The surrounding % makes Like match the text anywhere in Nome. Any % or _
                    // typed in the filter also works as a wildcard.
                    var filtro = "%" + FiltroNome + "%";
                    query = query.Where(p => EF.Functions.Like(p.Nome, filtro));
                }

                // The query is handed back already ordered, so the repository gets a sorted query.
                return query.OrderBy(p => p.Nome);
            });

            TotalPaginas = totalPaginas;
            // Clamps the page number when the results shrink: page 4 with only 2 pages becomes 2.
            if (PaginaAtual > TotalPaginas)
            {
                PaginaAtual = TotalPaginas;
            }

            foreach (var festa in festas)
            {
                Resultados.Add(festa);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "BuscarCommand: HomePageViewModel");
        }
        finally
        {
            // This also runs after the early return for a missing user, so the flag is cleared and
            // all three properties are announced in every case.
            EstaCarregando = false;
            OnPropertyChanged(nameof(EstaCarregando));
            OnPropertyChanged(nameof(PaginaAtual));
            OnPropertyChanged(nameof(TotalPaginas));
        }
    }
}
