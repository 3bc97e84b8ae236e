/*
 * Drives the festival page for one Festa. The constructor starts a search that loads up to 1000
 * set-aside lots not yet auctioned and the current user's open register for the festival. Opening
 * an auction builds a LeilaoViewModel from this page's repositories, the chosen lot and a print
 * queue shared by all instances, then navigates to LeilaoView; a Diversos lot is first picked in a
 * prize dialog. Opening a register parses ValorCaixa and saves a new FestaCaixa, and receiving
 * payments opens the ContasReceber dialog for that register.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using PrinoZo.Data;
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Models;
using PrinoZo.Services.Navigation;
using PrinoZo.Services.Printing;
using PrinoZo.Views._Pages.HomePage;
using PrinoZo.Views._Pages.Leilao;
using PrinoZo.Views.ContasReceber;
using PrinoZo.Views.Prenda.Lista;
using Serilog;

namespace PrinoZo.Views._Pages.FestaLeiloes;

/// <summary>
/// The festival page: the set-aside lots not yet auctioned, the user's open cash register for the
/// festival, receiving payments, starting a Diversos lot and opening a lot's auction.
/// </summary>
public class FestaLeiloesViewModel : ViewModelBase
{
    /// <summary>
    /// Most of these dependencies are only passed on to LeilaoViewModel and ContasReceberViewModel.
    /// </summary>
    private readonly INavigationService _navigationService;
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

    // Each PrintQueue keeps its own thread for good: the pages opened from here share one.
    private static readonly Lazy<IPrintQueue> _printQueue = new(() => new PrintQueue());

    /// <summary>
    /// The festival passed in at construction; every query and new lot or register here uses its
    /// Id.
    /// </summary>
    public Models.Festa Festa { get; }

    /// <summary>
    /// Plain property raised by hand; AbrirCaixaCommand reads it, so it also blocks a second
    /// opening while a save runs.
    /// </summary>
    public bool EstaCarregando { get; set; }

    /// <summary>
    /// Cleared and refilled by each search.
    /// </summary>
    public ObservableCollection<FestaPrendaSeparada> PrendasSeparadas { get; set; } = [];

    /// <summary>
    /// The register opened by this user for the festival and not yet closed; null when none.
    /// </summary>
    public FestaCaixa? CaixaAberto { get; private set; }
    /// <summary>
    /// Derived from CaixaAberto and raised by hand each time CaixaAberto changes.
    /// </summary>
    public bool TemCaixaAberto => CaixaAberto != null;

    /// <summary>
    /// Opening amount as typed, in pt-BR form; AbrirCaixa parses it and Buscar overwrites it with a
    /// found register's amount.
    /// </summary>
    private string _valorCaixa = "0,00";
    public string ValorCaixa
    {
        get => _valorCaixa;
        set
        {
            // Equal text raises no change notification.
            if (_valorCaixa != value)
            {
                _valorCaixa = value;
                OnPropertyChanged(nameof(ValorCaixa));
            }
        }
    }

    public AsyncRelayCommand BuscarCommand { get; }
    public RelayCommand AbrirLeilaoCommand { get; }
    public AsyncRelayCommand LeilaoDiversosCommand { get; }
    public AsyncRelayCommand AbrirCaixaCommand { get; }
    public AsyncRelayCommand ReceberPagamentosCommand { get; }
    public RelayCommand VoltarHomePageCommand { get; }

    public FestaLeiloesViewModel(
        INavigationService navigationService,
        IFestaPrendaSeparadaRepository festaPrendaSeparadaRepository,
        IFestaLeilaoRepository festaLeilaoRepository,
        IFestaCaixaRepository festaCaixaRepository,
        IPessoaRepository pessoaRepository,
        IPessoaTelefoneRepository pessoaTelefoneRepository,
        IPessoaEnderecoRepository pessoaEnderecoRepository,
        IContaReceberRepository contaReceberRepository,
        IContaReceberHistoricoRepository contaReceberHistoricoRepository,
        IPrendaRepository prendaRepository,
        IUsuarioLogadoRepository usuarioLogadoRepository,
        IDbContextFactory<AppDbContext> dbContextFactory,
        Models.Festa festa)
    {
        _navigationService = navigationService;
        _festaPrendaSeparadaRepository = festaPrendaSeparadaRepository;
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
        Festa = festa;

        BuscarCommand = new AsyncRelayCommand(Buscar);
        AbrirLeilaoCommand = new RelayCommand(p => AbrirLeilao(p as FestaPrendaSeparada));
        LeilaoDiversosCommand = new AsyncRelayCommand(LeilaoDiversos);
        // Opening needs no open register and no search or save running; receiving needs an open
        // register.
        AbrirCaixaCommand = new AsyncRelayCommand(AbrirCaixa, _ => !TemCaixaAberto && !EstaCarregando);
        ReceberPagamentosCommand = new AsyncRelayCommand(ReceberPagamentos, _ => TemCaixaAberto);
        VoltarHomePageCommand = new RelayCommand(_ => _navigationService.NavegarPara<HomePageView>());

        // Each command is registered against the property names its CanExecute depends on.
        RegisterCommandForProperty(nameof(TemCaixaAberto), AbrirCaixaCommand);
        RegisterCommandForProperty(nameof(EstaCarregando), AbrirCaixaCommand);
        RegisterCommandForProperty(nameof(TemCaixaAberto), ReceberPagamentosCommand);

        // The search is started without waiting, so the constructor returns before the lists are
        // filled.
        BuscarCommand.Execute(null);
    }

    private async Task Buscar(object? _)
    {
        try
        {
            EstaCarregando = true;
            OnPropertyChanged(nameof(EstaCarregando));

            PrendasSeparadas.Clear();

            // A single page of 1000 is requested, so at most 1000 lots are listed; lots already
            // auctioned are left out.
            var (itens, _) = await _festaPrendaSeparadaRepository.ListarTodosAsync(1, 1000, q => q
                .Where(e => e.FestaId == Festa.Id && !e.Leiloada));

            foreach (var item in itens)
            {
                // The festival is the one this page shows; it is not loaded again with each lot.
                item.Festa = Festa;
                PrendasSeparadas.Add(item);
            }

            // With no logged user the filter compares CreatedBy with Guid.Empty.
            var usuarioId = Program.Usuario?.Id ?? Guid.Empty;
            // Page size 1 keeps at most one open register; the query sets no order, so with
            // several open the one taken is not chosen here.
            var (caixas, _) = await _festaCaixaRepository.ListarTodosAsync(1, 1, q => q
                .Where(c => c.FestaId == Festa.Id && c.Fechamento == null && c.DeletedAt == null && c.CreatedBy == usuarioId));

            CaixaAberto = caixas.FirstOrDefault();
            // With no open register ValorCaixa keeps its current text. Example: ValorAbertura
            // 1500.5 shows as 1.500,50.
            if (CaixaAberto != null)
                ValorCaixa = CaixaAberto.ValorAbertura.ToString("N2", new CultureInfo("pt-BR"));
            // Both are raised so bindings and the registered commands see the new register.
            OnPropertyChanged(nameof(CaixaAberto));
            OnPropertyChanged(nameof(TemCaixaAberto));
        }
        catch (Exception ex)
        {
            Log.Error(ex, "BuscarCommand: FestaLeiloesViewModel");
        }
        finally
        {
            EstaCarregando = false;
            OnPropertyChanged(nameof(EstaCarregando));
        }
    }

    private void AbrirLeilao(FestaPrendaSeparada? prendaSeparada)
    {
        try
        {
            if (prendaSeparada == null) return;

            // The auction page gets this page's dependencies, the lot and the shared print queue.
            var viewModel = new LeilaoViewModel(_navigationService, _festaPrendaSeparadaRepository, _festaLeilaoRepository, _festaCaixaRepository, _pessoaRepository, _pessoaTelefoneRepository, _pessoaEnderecoRepository, _contaReceberRepository, _contaReceberHistoricoRepository, _prendaRepository, _usuarioLogadoRepository, _dbContextFactory, prendaSeparada, _printQueue.Value);
            // The view model is passed as the navigation parameter.
            _navigationService.NavegarPara<LeilaoView>(viewModel);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "AbrirLeilaoCommand: FestaLeiloesViewModel");
        }
    }

    /// <summary>
    /// A Diversos lot is only built here; the auction page stores it with its first sale.
    /// </summary>
    private async Task LeilaoDiversos(object? _)
    {
        try
        {
            // The prize list dialog is restricted to Diversos prizes; closing it without a choice
            // returns null and nothing opens.
            var prenda = await _navigationService.AbrirDialogAsync<Models.Prenda>(() => new PrendaListaView(new PrendaListaViewModel(_prendaRepository, _navigationService), true, TipoPrenda.Diversos));
            if (prenda == null) return;

            // The lot gets a fresh Id and Diversos set, and carries the loaded Festa and Prenda
            // objects.
            AbrirLeilao(new FestaPrendaSeparada
            {
                Id = Guid.NewGuid(),
                FestaId = Festa.Id,
                Festa = Festa,
                PrendaId = prenda.Id,
                Prenda = prenda,
                Diversos = true
            });
        }
        catch (Exception ex)
        {
            Log.Error(ex, "LeilaoDiversosCommand: FestaLeiloesViewModel");
        }
    }

    private async Task AbrirCaixa(object? _)
    {
        try
        {
            // NumberStyles.Any with pt-BR reads "1.234,56" as 1234.56; unparsable text or a
            // negative amount is refused, while zero is accepted.
            if (!decimal.TryParse(ValorCaixa, NumberStyles.Any, new CultureInfo("pt-BR"), out var valorAbertura) || valorAbertura < 0)
            {
                MessageBox.Show("Informe um valor de abertura válido.", "Abrir Caixa", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var resultado = MessageBox.Show(
                $"Deseja abrir o caixa com R$ {valorAbertura:N2}?",
                "Abrir Caixa",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            // A YesNo box has only these two answers, so anything but No proceeds.
            if (resultado == MessageBoxResult.No) return;

            // Set only after both prompts, so a cancelled opening never flips the flag.
            EstaCarregando = true;
            OnPropertyChanged(nameof(EstaCarregando));

            var caixa = new FestaCaixa
            {
                Id = Guid.NewGuid(),
                FestaId = Festa.Id,
                Festa = Festa,
                ValorAbertura = valorAbertura
            };

            // CaixaAberto is set only after the save returns; if it throws, the page still shows
            // no register.
            await _festaCaixaRepository.AdicionarAsync(caixa);

            CaixaAberto = caixa;
            OnPropertyChanged(nameof(CaixaAberto));
            OnPropertyChanged(nameof(TemCaixaAberto));
        }
        catch (Exception ex)
        {
            Log.Error(ex, "AbrirCaixaCommand: FestaLeiloesViewModel");
        }
        finally
        {
            EstaCarregando = false;
            OnPropertyChanged(nameof(EstaCarregando));
        }
    }

    private async Task ReceberPagamentos(object? _)
    {
        try
        {
            // Returns quietly without an open register, matching the command's CanExecute.
            if (CaixaAberto == null) return;

            // The dialog gets this festival, the open register's Id and the shared print queue;
            // its result is not read.
            await _navigationService.AbrirDialogAsync<object>(() => new ContasReceberView(new ContasReceberViewModel(
                _contaReceberRepository,
                _contaReceberHistoricoRepository,
                _festaLeilaoRepository,
                _festaPrendaSeparadaRepository,
                _navigationService,
                _dbContextFactory,
                Festa,
                CaixaAberto.Id,
                _printQueue.Value)));
        }
        catch (Exception ex)
        {
            Log.Error(ex, "ReceberPagamentosCommand: FestaLeiloesViewModel");
        }
    }
}
