/*
 * Drives a paginated list of pending receivable accounts with person, event and prize-type
 * filters, plus per-account discount, surcharge, reversal and bulk payment. CarregarContasAsync
 * does the first full load: it fetches page 1, then totals and filter options in parallel. Later
 * filter changes go through SolicitarAtualizacao to CarregarPaginaAsync, which reloads page 1 and
 * recalculates totals. Every load first cancels the previous one through a shared
 * CancellationTokenSource, so a slow older result can't overwrite a newer one. Selections live in
 * an id set that survives paging, and a payment splits the entered amounts across the selected
 * accounts, oldest first, inside one database transaction.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using PrinoZo.Data;
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Impressoes;
using PrinoZo.Models;
using PrinoZo.Services.Navigation;
using PrinoZo.Services.Printing;
using PrinoZo.Views.ContasReceber;
using PrinoZo.Views.DialogValor;
using PrinoZo.Views.ReceberPagamento;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System.Diagnostics;

namespace PrinoZo.Views.ContasReceber;

public class ContasReceberViewModel : ViewModelBase
{
    /// <summary>
    /// Rows per page, used both as the query size and as the divisor for the page count.
    /// </summary>
    private const int TamanhoPagina = 50;

    private readonly INavigationService _navigationService;
    private readonly IContaReceberRepository _contaReceberRepository;
    private readonly IContaReceberHistoricoRepository _historicoRepository;
    private readonly IFestaLeilaoRepository _festaLeilaoRepository;
    private readonly IFestaPrendaSeparadaRepository _festaPrendaSeparadaRepository;
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory;
    private readonly IPrintQueue _printQueue;
    /// <summary>
    /// Raw person/event option rows from the last options query; the person and event choice lists
    /// are rebuilt from this.
    /// </summary>
    private readonly List<ContaReceberOpcao> _opcoes = [];
    /// <summary>
    /// Ids of accounts ticked by the user, kept across page changes so a row reloaded on another
    /// visit comes back ticked.
    /// </summary>
    private readonly HashSet<Guid> _contasSelecionadas = [];
    /// <summary>
    /// Cash-register id written onto every payment history row created here; null when none was
    /// passed in.
    /// </summary>
    private Guid? _festaCaixaId;
    /// <summary>
    /// Event id actually sent in the filter, kept apart from _festaSelecionada so the filter still
    /// holds when the option object is replaced during a rebuild.
    /// </summary>
    private Guid? _festaSelecionadaId;
    private TipoPrendaFiltro _tipoSelecionado = TipoPrendaFiltro.Ambos;
    /// <summary>
    /// Source for the query in flight; replaced on each new query so the old one sees cancellation.
    /// </summary>
    private CancellationTokenSource? _consultaCts;
    /// <summary>
    /// Stays false until the first full load, so page changes and filter edits before it do
    /// nothing.
    /// </summary>
    private bool _consultaExecutada;
    /// <summary>
    /// Reset on each full load; lets a later filtered reload fetch the options itself if the full
    /// load's option fetch never finished.
    /// </summary>
    private bool _opcoesCarregadas;
    /// <summary>
    /// Set while the selected filter values are restored after an options rebuild, so those
    /// assignments don't start a reload.
    /// </summary>
    private bool _suprimirAtualizacao;
    private bool _estaCarregando;
    private OpcaoFiltroContaReceber? _pessoaSelecionada;
    private OpcaoFiltroContaReceber? _festaSelecionada;
    private ObservableCollection<ContaReceberItemViewModel> _contasFiltradas = [];
    private ObservableCollection<IReadOnlyList<ContaReceberItemViewModel>> _linhasContas = [];
    private int _colunasPorLinha = 1;
    private ObservableCollection<OpcaoFiltroContaReceber> _pessoasFiltradas = [];
    private string _pessoaFiltroTexto = string.Empty;
    private ObservableCollection<OpcaoFiltroContaReceber> _festasFiltradas = [];
    private string _festaFiltroTexto = string.Empty;
    private decimal _totalReceber;
    private int _paginaAtual = 1;
    private int _totalPaginas = 1;
    private int _totalRegistros;

    /// <summary>
    /// All enum values in declaration order, for the prize-type selector.
    /// </summary>
    public static IEnumerable<TipoPrendaFiltro> Tipos => Enum.GetValues(typeof(TipoPrendaFiltro)).Cast<TipoPrendaFiltro>();
    public string Titulo { get; } = "Contas a Receber";

    public TipoPrendaFiltro TipoSelecionado
    {
        get => _tipoSelecionado;
        set
        {
            // SetProperty returns false when the value is unchanged, so re-selecting the same type
            // neither refilters nor reloads.
            if (!SetProperty(ref _tipoSelecionado, value)) return;

            AtualizarListasFiltros();
            SolicitarAtualizacao();
        }
    }

    public bool EstaCarregando
    {
        get => _estaCarregando;
        private set => SetProperty(ref _estaCarregando, value);
    }

    public ObservableCollection<OpcaoFiltroContaReceber> PessoasDisponiveis { get; } = [];
    public ObservableCollection<OpcaoFiltroContaReceber> FestasDisponiveis { get; } = [];

    public ObservableCollection<ContaReceberItemViewModel> ContasFiltradas
    {
        get => _contasFiltradas;
        private set => SetProperty(ref _contasFiltradas, value);
    }

    public ObservableCollection<IReadOnlyList<ContaReceberItemViewModel>> LinhasContas
    {
        get => _linhasContas;
        private set => SetProperty(ref _linhasContas, value);
    }

    /// <summary>
    /// Changed only through AtualizarColunasPorLinha, which raises the change notification itself.
    /// </summary>
    public int ColunasPorLinha => _colunasPorLinha;

    public ObservableCollection<OpcaoFiltroContaReceber> PessoasFiltradas
    {
        get => _pessoasFiltradas;
        private set => SetProperty(ref _pessoasFiltradas, value);
    }

    public OpcaoFiltroContaReceber? PessoaSelecionada
    {
        get => _pessoaSelecionada;
        set
        {
            // A new person narrows the query, so page 1 is reloaded with fresh totals.
            if (!SetProperty(ref _pessoaSelecionada, value)) return;

            AtualizarListasFiltros();
            SolicitarAtualizacao();
        }
    }

    public string PessoaFiltroTexto
    {
        get => _pessoaFiltroTexto;
        set
        {
            // Typing only narrows the visible list of people locally; it sends no query.
            if (SetProperty(ref _pessoaFiltroTexto, value))
                FiltrarPessoas();
        }
    }

    public ObservableCollection<OpcaoFiltroContaReceber> FestasFiltradas
    {
        get => _festasFiltradas;
        private set => SetProperty(ref _festasFiltradas, value);
    }

    public OpcaoFiltroContaReceber? FestaSelecionada
    {
        get => _festaSelecionada;
        set
        {
            if (!SetProperty(ref _festaSelecionada, value)) return;

            // The id is kept before the reload so CriarFiltro sends the new event even if the
            // option object is later swapped.
            _festaSelecionadaId = value?.Id;
            AtualizarListasFiltros();
            SolicitarAtualizacao();
        }
    }

    public string FestaFiltroTexto
    {
        get => _festaFiltroTexto;
        set
        {
            if (SetProperty(ref _festaFiltroTexto, value))
                FiltrarFestas();
        }
    }

    /// <summary>
    /// Sums only rows on the current page; accounts ticked on other pages are in
    /// _contasSelecionadas but not in this total.
    /// </summary>
    public decimal TotalSelecionado => ContasFiltradas.Where(c => c.Selecionada).Sum(c => c.ValorFaltante);

    public AsyncRelayCommand ReceberSelecionadasCommand { get; }
    public AsyncRelayCommand CarregarContasCommand { get; }
    public AsyncRelayCommand PaginaAnteriorCommand { get; }
    public AsyncRelayCommand ProximaPaginaCommand { get; }
    public AsyncRelayCommand EstornarCommand { get; }

    public decimal TotalReceber
    {
        get => _totalReceber;
        private set => SetProperty(ref _totalReceber, value);
    }

    public int PaginaAtual
    {
        get => _paginaAtual;
        private set
        {
            if (SetProperty(ref _paginaAtual, value))
                OnPropertyChanged(nameof(DescricaoPaginacao));
        }
    }

    public int TotalPaginas
    {
        get => _totalPaginas;
        private set
        {
            if (SetProperty(ref _totalPaginas, value))
                OnPropertyChanged(nameof(DescricaoPaginacao));
        }
    }

    public int TotalRegistros
    {
        get => _totalRegistros;
        private set
        {
            if (SetProperty(ref _totalRegistros, value))
                OnPropertyChanged(nameof(DescricaoPaginacao));
        }
    }

    public string DescricaoPaginacao => $"Página {PaginaAtual:N0} de {TotalPaginas:N0} • {TotalRegistros:N0} registro(s)";

    /// <summary>
    /// Also looks at the current page only, so receiving is allowed only when at least one visible
    /// row is ticked.
    /// </summary>
    public bool PodeReceber(object? b) => ContasFiltradas.Any(c => c.Selecionada);
    public RelayCommand DescontoCommand { get; }
    public RelayCommand AcrescimoCommand { get; }

    /// <summary>
    /// festa preselects an event filter before anything is loaded; festaCaixaId is carried into
    /// each payment; without a print queue a new PrintQueue is created.
    /// </summary>
    public ContasReceberViewModel(
        IContaReceberRepository contaReceberRepository,
        IContaReceberHistoricoRepository historicoRepository,
        IFestaLeilaoRepository festaLeilaoRepository,
        IFestaPrendaSeparadaRepository festaPrendaSeparadaRepository,
        INavigationService navigationService,
        IDbContextFactory<AppDbContext> dbContextFactory,
        Models.Festa? festa = null,
        Guid? festaCaixaId = null,
        IPrintQueue? printQueue = null
        )
    {
        _contaReceberRepository = contaReceberRepository;
        _historicoRepository = historicoRepository;
        _festaLeilaoRepository = festaLeilaoRepository;
        _festaPrendaSeparadaRepository = festaPrendaSeparadaRepository;
        _navigationService = navigationService;
        _dbContextFactory = dbContextFactory;
        _printQueue = printQueue ?? new PrintQueue();
        _festaCaixaId = festaCaixaId;
        _festaSelecionadaId = festa?.Id;
        // The backing field is set directly so the setter's reload is not triggered during
        // construction.
        _festaSelecionada = festa == null
            ? null
            : new OpcaoFiltroContaReceber(festa.Id, festa.Nome);

        ReceberSelecionadasCommand = new AsyncRelayCommand(ReceberSelecionadas, PodeReceber);
        CarregarContasCommand = new AsyncRelayCommand(CarregarContasAsync);
        // Both paging commands are blocked while a load runs and at the first or last page; the
        // page number is computed when the command runs.
        PaginaAnteriorCommand = new AsyncRelayCommand(_ => CarregarPaginaAsync(PaginaAtual - 1), _ => !EstaCarregando && PaginaAtual > 1);
        ProximaPaginaCommand = new AsyncRelayCommand(_ => CarregarPaginaAsync(PaginaAtual + 1), _ => !EstaCarregando && PaginaAtual < TotalPaginas);
        // The command parameter is cast with 'as', so any non-ContaReceber argument arrives as
        // null and the method returns at once.
        EstornarCommand = new AsyncRelayCommand(e => Estornar(e as ContaReceber));
        DescontoCommand = new RelayCommand(e => Desconto(e as ContaReceber));
        AcrescimoCommand = new RelayCommand(e => Acrescimo(e as ContaReceber));

        RegisterCommandForProperty(nameof(ContasFiltradas), ReceberSelecionadasCommand);
        RegisterCommandForProperty(nameof(EstaCarregando), PaginaAnteriorCommand);
        RegisterCommandForProperty(nameof(EstaCarregando), ProximaPaginaCommand);
    }

    /// <summary>
    /// async void because it is started from a RelayCommand; every exception is caught here, as
    /// nothing awaits it.
    /// </summary>
    public async void Desconto(ContaReceber? conta)
    {
        try
        {
            if (conta == null) return;

            // Only an admin or the user who created the account may change it; other users get the
            // message as a warning.
            var usuario = Program.Usuario ?? throw new InvalidOperationException("Usuário não autenticado.");
            if (!usuario.IsAdmin && usuario.Id != conta.CreatedBy)
                throw new InvalidOperationException("Você não tem permissão para editar essa conta");

            EstaCarregando = true;
            OnPropertyChanged(nameof(EstaCarregando));


            // The dialog opens with the current discount; a cancelled dialog returns through
            // finally and leaves the account unchanged.
            var dialog = new DialogValorView(TipoValor.Desconto, conta.Desconto, "")
            {
                Owner = System.Windows.Application.Current.MainWindow
            };

            if (dialog.ShowDialog() != true) return;

            // The discount must be strictly below value plus surcharge; with value 100 and
            // surcharge 10, 109.99 passes and 110 is refused. Payments already made are not part
            // of this check.
            if (dialog.Valor >= conta.Valor + conta.Acrescimo)
                throw new InvalidOperationException("Valor de desconto maior que a dívida");

            conta.Desconto = dialog.Valor;

            // After saving, the whole list, totals and options are reloaded so the balance shown
            // reflects the new discount.
            await _contaReceberRepository.AtualizarAsync(conta);
            await CarregarContasCommand.ExecuteAsync(null);
        }
        catch (InvalidOperationException ex)
        {
            // A refused value or a missing permission is told to the user.
            System.Windows.MessageBox.Show(
                ex.Message,
                "Atenção",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Warning);
        }
        catch (Exception ex)
        {
            // Other failures are only logged; the user sees no message.
            Log.Error(ex, $"DescontoCommand: {nameof(ContasReceberViewModel)}");
        }
        finally
        {
            EstaCarregando = false;
            OnPropertyChanged(nameof(EstaCarregando));
        }
    }

    /// <summary>
    /// Same flow as Desconto, but the dialog also edits the account note and there is no upper
    /// limit on the surcharge.
    /// </summary>
    public async void Acrescimo(ContaReceber? conta)
    {
        try
        {
            if (conta == null) return;

            var usuario = Program.Usuario ?? throw new InvalidOperationException("Usuário não autenticado.");
            if (!usuario.IsAdmin && usuario.Id != conta.CreatedBy)
                throw new InvalidOperationException("Você não tem permissão para editar essa conta");

            EstaCarregando = true;
            OnPropertyChanged(nameof(EstaCarregando));


            var dialog = new DialogValorView(TipoValor.Acrescimo, conta.Acrescimo, conta.Observacao ?? "")
            {
                Owner = System.Windows.Application.Current.MainWindow
            };

            if (dialog.ShowDialog() != true) return;


            // Both fields are overwritten with the dialog's values before saving.
            conta.Acrescimo = dialog.Valor;
            conta.Observacao = dialog.Observacao;

            await _contaReceberRepository.AtualizarAsync(conta);
            await CarregarContasCommand.ExecuteAsync(null);
        }
        catch (InvalidOperationException ex)
        {
            // A refused value or a missing permission is told to the user.
            System.Windows.MessageBox.Show(
                ex.Message,
                "Atenção",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Warning);
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"AcrescimoCommand: {nameof(ContasReceberViewModel)}");
        }
        finally
        {
            EstaCarregando = false;
            OnPropertyChanged(nameof(EstaCarregando));
        }
    }

    /// <summary>
    /// Deletes an unpaid auction sale and its receivable, making a non-"Diversos" prize available
    /// again.
    /// </summary>
    public async Task Estornar(ContaReceber? conta)
    {
        try
        {
            if (conta == null) return;

            var usuario = Program.Usuario ?? throw new InvalidOperationException("Usuário não autenticado.");
            if (!usuario.IsAdmin && usuario.Id != conta.CreatedBy)
                throw new InvalidOperationException("Você não tem permissão para estornar essa conta");

            // Any payment history blocks the reversal; null history counts as none, because null >
            // 0 is false.
            if (conta.Historico?.Count > 0)
                throw new InvalidOperationException("Ops! Não é possível estornar esta conta porque já existem pagamentos registrados");

            // Only an explicit No cancels; closing the dialog returns Yes or No, as YesNo has no
            // other result.
            if (System.Windows.MessageBox.Show(
                    $"Tem certeza que deseja estornar a conta de {conta.Pessoa.Nome} no valor de R${conta.Valor:N2}?",
                    "Confirmar estorno",
                    System.Windows.MessageBoxButton.YesNo,
                    System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.No)
                return;

            EstaCarregando = true;
            OnPropertyChanged(nameof(EstaCarregando));

            // Marks the prize as not auctioned so it can be sold again; "Diversos" prizes are left
            // unchanged.
            var prenda = conta.FestaLeilao.Prenda;
            if (!prenda.Diversos)
            {
                prenda.Leiloada = false;
                await _festaPrendaSeparadaRepository.AtualizarAsync(prenda);
            }

            // The auction entry is removed before the account, which refers to it by
            // FestaLeilaoId.
            await _festaLeilaoRepository.RemoverAsync(conta.FestaLeilaoId);
            await _contaReceberRepository.RemoverAsync(conta.Id);

            await CarregarContasCommand.ExecuteAsync(null);
        }
        catch (InvalidOperationException ex)
        {
            System.Windows.MessageBox.Show(
                ex.Message,
                "Atenção",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Error);
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"EstornarCommand: {nameof(ContasReceberViewModel)}");
        }
        finally
        {
            EstaCarregando = false;
            OnPropertyChanged(nameof(EstaCarregando));
        }
    }

    /// <summary>
    /// Full load: page 1 first, then totals and filter options, so the list appears before the
    /// slower queries end.
    /// </summary>
    public async Task CarregarContasAsync(object? _)
    {
        if (Program.Usuario is null) return;

        // Starts as None so finally can tell whether IniciarNovaConsulta ran before a failure.
        var token = CancellationToken.None;
        try
        {
            token = IniciarNovaConsulta();
            EstaCarregando = true;
            _consultaExecutada = true;
            _opcoesCarregadas = false;

            var filtro = CriarFiltro();
            // Totals are not recalculated here because CarregarComplementosAsync fetches them
            // next; the page count from before is used until then.
            await CarregarPaginaCoreAsync(1, token, recalcularResumo: false, filtro);
            // The loading flag clears as soon as the rows are shown, freeing the paging buttons
            // while totals and options load.
            EstaCarregando = false;
            await CarregarComplementosAsync(filtro, token);
        }
        catch (OperationCanceledException)
        {
            // Consulta substituída por uma busca mais recente.
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"CarregarContasAsyncCommand: {nameof(ContasReceberViewModel)}");
            System.Windows.MessageBox.Show(
                "Não foi possível carregar as contas a receber.",
                "Erro",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Error);
        }
        finally
        {
            // An un-cancellable token means the query never started, so the flag is cleared; a
            // cancelled token belongs to a newer query that owns the flag.
            if (!token.CanBeCanceled || !token.IsCancellationRequested)
                EstaCarregando = false;
        }
    }

    /// <summary>
    /// Runs the totals and option queries together and applies both only if this query has not been
    /// replaced meanwhile.
    /// </summary>
    private async Task CarregarComplementosAsync(ContaReceberFiltro filtro, CancellationToken token)
    {
        var resumoTask = MedirConsultaAsync("totais", () => _contaReceberRepository.ObterResumoPendentesAsync(filtro, token));
        var opcoesTask = MedirConsultaAsync("opções de filtros", () => _contaReceberRepository.ListarOpcoesPendentesAsync(ObterUsuarioFiltro(), token));
        await Task.WhenAll(resumoTask, opcoesTask);

        token.ThrowIfCancellationRequested();

        AplicarResumo(await resumoTask);
        AplicarOpcoes(await opcoesTask);
    }

    /// <summary>
    /// Page-change and filter-change entry point; the recalcularResumo argument chooses whether
    /// totals and page count are refreshed.
    /// </summary>
    private async Task CarregarPaginaAsync(int pagina, bool recalcularResumo = false)
    {
        // Ignored until the first full load has run.
        if (!_consultaExecutada) return;

        var token = IniciarNovaConsulta();

        try
        {
            EstaCarregando = true;
            var filtro = CriarFiltro();
            await CarregarPaginaCoreAsync(pagina, token, recalcularResumo, filtro);
        }
        catch (OperationCanceledException)
        {
            // Consulta substituída por uma busca mais recente.
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"CarregarPaginaAsync: {nameof(ContasReceberViewModel)}");
            System.Windows.MessageBox.Show(
                "Não foi possível atualizar a listagem.",
                "Erro",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Error);
        }
        finally
        {
            // A replaced query leaves the flag to its successor.
            if (!token.IsCancellationRequested)
                EstaCarregando = false;
        }
    }

    /// <summary>
    /// Loads one page and, when asked, the filtered totals, then steps back to the last page if the
    /// requested one no longer exists.
    /// </summary>
    private async Task CarregarPaginaCoreAsync(int pagina, CancellationToken token, bool recalcularResumo, ContaReceberFiltro filtro)
    {
        // Page numbers below 1 are raised to 1.
        pagina = Math.Max(1, pagina);

        var paginaTask = MedirConsultaAsync("página de registros", () => _contaReceberRepository.ListarPendentesComSaldoAsync(filtro, pagina, TamanhoPagina, token));
        var resumoTask = recalcularResumo
            ? MedirConsultaAsync("totais filtrados", () => _contaReceberRepository.ObterResumoPendentesAsync(filtro, token))
            : null;

        // Without a totals query the page query is awaited alone below.
        if (resumoTask is not null)
            await Task.WhenAll(paginaTask, resumoTask);

        var itens = await paginaTask;
        var resumo = resumoTask is null ? null : await resumoTask;
        token.ThrowIfCancellationRequested();

        // Example: 120 records give ceil(120 / 50) = 3 pages; 0 records still count as 1 page.
        // Without fresh totals the current count is reused.
        var totalPaginas = resumo is null
            ? TotalPaginas
            : Math.Max(1, (int)Math.Ceiling(resumo.TotalRegistros / (double)TamanhoPagina));

        // Asking for page 4 when only 3 exist fetches page 3 instead; fresh totals are applied
        // first so the count shown matches.
        if (pagina > totalPaginas)
        {
            if (resumo is not null) AplicarResumo(resumo);

            await CarregarPaginaCoreAsync(totalPaginas, token, recalcularResumo: false, filtro);
            return;
        }

        // Rows are shown before PaginaAtual changes, and the paging commands re-check their limits
        // right after.
        AplicarItens(itens);
        PaginaAtual = pagina;
        PaginaAnteriorCommand.RaiseCanExecuteChanged();
        ProximaPaginaCommand.RaiseCanExecuteChanged();

        if (resumo is not null)
            AplicarResumo(resumo);

        // Plain page moves stop here; only filter changes go on to options and the final range
        // check.
        if (!recalcularResumo) return;

        // Options are fetched here only if the full load's option fetch never completed, for
        // example because it was cancelled.
        if (!_opcoesCarregadas)
        {
            var opcoes = await MedirConsultaAsync("opções de filtros", () => _contaReceberRepository.ListarOpcoesPendentesAsync(ObterUsuarioFiltro(), token));

            token.ThrowIfCancellationRequested();

            AplicarOpcoes(opcoes);
        }

        // Guards the case where applying options or totals left the current page past the last
        // page.
        if (PaginaAtual > TotalPaginas)
            await CarregarPaginaCoreAsync(TotalPaginas, token, recalcularResumo: false, filtro);
    }

    /// <summary>
    /// Wraps each row with its balance and restores its ticked state from the id set.
    /// </summary>
    private void AplicarItens(IReadOnlyList<ContaReceberComSaldo> itens)
    {
        var itensView = itens.Select(item =>
        {
            var c = item.Conta;
            // ValorFaltante is value + surcharge - discount - paid; e.g. 100 + 10 - 5 - 30 = 75,
            // with Total 105.
            var itemView = new ContaReceberItemViewModel
            {
                Conta = c,
                ValorFaltante = c.Valor + c.Acrescimo - c.Desconto - item.Pago,
                Total = c.Valor + c.Acrescimo - c.Desconto,
                Pago = item.Pago,
                Selecionada = _contasSelecionadas.Contains(c.Id)
            };
            // Each new row reports ticks back to this view model through
            // ContaItem_PropertyChanged.
            itemView.PropertyChanged += ContaItem_PropertyChanged;
            return itemView;
        });

        // A new collection replaces the old one, so the rows are regrouped and the selection
        // totals are re-announced.
        ContasFiltradas = new ObservableCollection<ContaReceberItemViewModel>(itensView);
        AtualizarLinhasContas();
        OnPropertyChanged(nameof(TotalSelecionado));
        OnPropertyChanged(nameof(PodeReceber));
    }

    private void AplicarResumo(ContaReceberResumo resumo)
    {
        TotalRegistros = resumo.TotalRegistros;
        // Same page count formula as CarregarPaginaCoreAsync, with at least 1 page.
        TotalPaginas = Math.Max(1, (int)Math.Ceiling(resumo.TotalRegistros / (double)TamanhoPagina));
        TotalReceber = resumo.TotalReceber;
        PaginaAnteriorCommand.RaiseCanExecuteChanged();
        ProximaPaginaCommand.RaiseCanExecuteChanged();
    }

    private void AplicarOpcoes(IReadOnlyList<ContaReceberOpcao> opcoes)
    {
        _opcoes.Clear();
        _opcoes.AddRange(opcoes);
        _opcoesCarregadas = true;
        AtualizarOpcoesFiltros();
    }

    /// <summary>
    /// Builds the query filter from the current selections; "Ambos" becomes a null Diversos value.
    /// </summary>
    private ContaReceberFiltro CriarFiltro() => new()
    {
        CriadoPor = ObterUsuarioFiltro(),
        PessoaId = PessoaSelecionada?.Id,
        FestaId = _festaSelecionadaId,
        Diversos = TipoSelecionado switch
        {
            TipoPrendaFiltro.Principal => false,
            TipoPrendaFiltro.Diversos => true,
            _ => null
        }
    };

    /// <summary>
    /// Null for admins and when no user is set; other users get their own id as CriadoPor.
    /// </summary>
    private static Guid? ObterUsuarioFiltro()
    {
        var usuario = Program.Usuario;
        return usuario is null || usuario.IsAdmin ? null : usuario.Id;
    }

    /// <summary>
    /// Runs a query and logs a warning when it takes 3000 ms or more; exceptions pass through
    /// unlogged here.
    /// </summary>
    private static async Task<T> MedirConsultaAsync<T>(string etapa, Func<Task<T>> consulta)
    {
        var relogio = Stopwatch.StartNew();
        var resultado = await consulta();
        relogio.Stop();

        if (relogio.ElapsedMilliseconds >= 3000)
            Log.Warning(
                "Consulta lenta em ContasReceber: {Etapa} levou {TempoMs} ms",
                etapa,
                relogio.ElapsedMilliseconds);

        return resultado;
    }

    /// <summary>
    /// Starts the reload without awaiting it; CarregarPaginaAsync catches its own exceptions.
    /// </summary>
    private void SolicitarAtualizacao()
    {
        if (_consultaExecutada && !_suprimirAtualizacao)
            CarregarPaginaAsync(1, recalcularResumo: true);
    }

    /// <summary>
    /// Cancels and disposes the previous source before creating a new one, so only the newest query
    /// can apply results.
    /// </summary>
    private CancellationToken IniciarNovaConsulta()
    {
        _consultaCts?.Cancel();
        _consultaCts?.Dispose();
        _consultaCts = new CancellationTokenSource();
        return _consultaCts.Token;
    }

    /// <summary>
    /// Splits each payment from the dialog across the ticked accounts on this page, oldest first,
    /// and records it in one transaction.
    /// </summary>
    private async Task ReceberSelecionadas(object? b)
    {
        // Set once the transaction commits, so later errors are reported as printing failures
        // rather than failed payments.
        var pagamentoConcluido = false;
        try
        {
            // Only rows with a positive balance take part, ordered by creation date so older debts
            // are settled first.
            var selecionadas = ContasFiltradas
                .Where(c => c.Selecionada && c.ValorFaltante > 0)
                .OrderBy(c => c.Conta.CreatedAt)
                .ToList();

            if (selecionadas.Count == 0) return;

            // The dialog is offered the sum of the balances shown; it returns one or more partial
            // payments.
            var dialog = new ReceberPagamentoView(selecionadas.Sum(s => s.ValorFaltante))
            {
                Owner = System.Windows.Application.Current.MainWindow
            };

            if (dialog.ShowDialog() != true) return;
            var pagamentos = dialog.Resultado;
            if (pagamentos.Count == 0) return;

            EstaCarregando = true;
            OnPropertyChanged(nameof(EstaCarregando));
            var contaIds = selecionadas.Select(c => c.Conta.Id).ToList();
            var pagoPorConta = new Dictionary<Guid, decimal>();

            await using (var dbContext = await _dbContextFactory.CreateDbContextAsync())
            await using (var transaction = await dbContext.Database.BeginTransactionAsync())
            {
                // Accounts and history are read again in a fresh context, so balances come from
                // the database and not from the displayed rows.
                var contasPorId = await dbContext.Set<ContaReceber>()
                    .Where(c => contaIds.Contains(c.Id))
                    .ToDictionaryAsync(c => c.Id);

                // Payments marked as deleted are left out of the amount already paid.
                var historicoPorConta = await dbContext.Set<ContaReceberHistorico>()
                    .Where(h => contaIds.Contains(h.ContaReceberId) &&
                                h.DeletedAt == null)
                    .ToListAsync();

                foreach (var item in historicoPorConta.GroupBy(h => h.ContaReceberId))
                    pagoPorConta[item.Key] = item.Sum(h => h.Valor);

                // Example: balances A = 30, B = 50, payments 40 cash and 20 card. Cash puts 30 on
                // A and 10 on B, card puts 20 on B, leaving B with 20 due. Any amount left after
                // all balances are covered is not recorded.
                foreach (var pagamentoParcial in pagamentos)
                {
                    var restante = pagamentoParcial.ValorDecimal;
                    foreach (var selecionada in selecionadas)
                    {
                        if (restante <= 0) break;

                        // An account deleted since the list was shown aborts the whole transaction
                        // with a message.
                        if (!contasPorId.TryGetValue(selecionada.Conta.Id, out var conta))
                            throw new InvalidOperationException("Uma das contas selecionadas não foi encontrada.");

                        pagoPorConta.TryGetValue(conta.Id, out var jaPago);
                        var valorRestaNaConta = conta.Valor + conta.Acrescimo - conta.Desconto - jaPago;
                        // Accounts already settled, possibly by an earlier payment in this same
                        // loop, are skipped.
                        if (valorRestaNaConta <= 0) continue;

                        var aplicar = Math.Min(valorRestaNaConta, restante);
                        dbContext.Set<ContaReceberHistorico>().Add(new ContaReceberHistorico
                        {
                            Id = Guid.NewGuid(),
                            ContaReceberId = conta.Id,
                            FormaPgto = pagamentoParcial.Forma?.DisplayName ?? FormaPagamento.Dinheiro.ToString(),
                            Valor = aplicar,
                            FestaCaixaId = _festaCaixaId,
                            CreatedAt = DateTime.Now,
                            CreatedBy = Program.Usuario?.Id ?? Guid.Empty,
                            ContaReceber = conta
                        });

                        // The running total is updated here so the next payment sees the reduced
                        // balance.
                        pagoPorConta[conta.Id] = jaPago + aplicar;
                        restante -= aplicar;
                    }
                }

                // An account whose total paid reaches value + surcharge - discount gets its
                // payment date; a date already set is kept.
                foreach (var conta in contasPorId.Values)
                {
                    var valorTotal = conta.Valor + conta.Acrescimo - conta.Desconto;
                    if (pagoPorConta.TryGetValue(conta.Id, out var totalPago) && totalPago >= valorTotal)
                    {
                        if (conta.DataPgto is null)
                        {
                            conta.DataPgto = DateTime.Now;
                            conta.UpdatedAt = DateTime.Now;
                        }
                    }
                }

                // Saving and committing happen together; any earlier exception leaves nothing
                // written.
                await dbContext.SaveChangesAsync();
                await transaction.CommitAsync();
            }

            pagamentoConcluido = true;
            // Paid accounts are unticked before the reload so they don't come back selected.
            _contasSelecionadas.ExceptWith(contaIds);
            await CarregarContasCommand.ExecuteAsync(null);

            /*
             * O comprovante usa somente os valores já confirmados,
             * incluindo os totais anteriores das contas parcialmente pagas.
             */
            if (Program.ImpressoraTermica is null)
            {
                // Raised after the payment is stored, so the catch shows a
                // payment-done-but-printing-failed message.
                throw new InvalidOperationException("Impressora térmica não configurada");
            }

            var impressora = Program.ImpressoraTermica;
            // The receipt gets the paid-per-account totals, which include earlier payments, and
            // TotalReceber as it is after the reload.
            var comprovante = new ComprovantePagamento(
                selecionadas,
                pagoPorConta,
                pagamentos,
                impressora,
                TotalReceber);

            // Printing is queued under a label rather than run here.
            _printQueue.Enfileirar(
                () => comprovante.Imprimir(2),
                "Comprovante de pagamento");
        }
        catch (InvalidOperationException ex)
        {
            // The same exception type means either a refused payment or a print problem, told
            // apart by pagamentoConcluido.
            System.Windows.MessageBox.Show(
                pagamentoConcluido
                    ? "Pagamento realizado com sucesso, mas ocorreu um erro ao imprimir o comprovante.\n\nMotivo: " + ex.Message
                    : ex.Message,
                "Atenção",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Warning);
        }
        catch (Exception ex)
        {
            Log.Error(ex, pagamentoConcluido
                ? "Falha ao imprimir comprovante de pagamento"
                : $"ReceberSelecionadasCommand: {nameof(ContasReceberViewModel)}");
            System.Windows.MessageBox.Show(
                pagamentoConcluido
                    ? "Pagamento realizado com sucesso, mas ocorreu um erro ao imprimir o comprovante."
                    : "Não foi possível concluir o pagamento.",
                pagamentoConcluido ? "Erro na Impressão" : "Erro",
                System.Windows.MessageBoxButton.OK,
                pagamentoConcluido ? System.Windows.MessageBoxImage.Warning : System.Windows.MessageBoxImage.Error);
        }
        finally
        {
            EstaCarregando = false;
            OnPropertyChanged(nameof(EstaCarregando));
        }
    }

    /// <summary>
    /// Fits cards of 360 units across the given width, at least one; e.g. 1000 gives 2 columns, 300
    /// gives 1.
    /// </summary>
    public void AtualizarColunasPorLinha(double larguraDisponivel)
    {
        const double larguraCard = 360;
        var colunas = Math.Max(1, (int)(larguraDisponivel / larguraCard));
        // The rows are rebuilt only when the column count changes.
        if (_colunasPorLinha == colunas) return;

        _colunasPorLinha = colunas;
        OnPropertyChanged(nameof(ColunasPorLinha));
        AtualizarLinhasContas();
    }

    /// <summary>
    /// Groups the current page into rows of the column count; 7 rows with 3 columns give rows of 3,
    /// 3 and 1.
    /// </summary>
    private void AtualizarLinhasContas()
    {
        LinhasContas = new ObservableCollection<IReadOnlyList<ContaReceberItemViewModel>>(
            ContasFiltradas.Chunk(_colunasPorLinha).Select(linha => (IReadOnlyList<ContaReceberItemViewModel>)linha));
    }

    private void ContaItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only tick changes of row view models matter here.
        if (e.PropertyName != nameof(ContaReceberItemViewModel.Selecionada) ||
            sender is not ContaReceberItemViewModel item) return;

        if (item.Selecionada)
        {
            _contasSelecionadas.Add(item.Conta.Id);
            // Ticking an account with no person filter sets the filter to that account's person,
            // which reloads page 1 with only that person's accounts. If the person is not among
            // the options, a new option is made from the account.
            if (PessoaSelecionada is null)
                PessoaSelecionada = PessoasDisponiveis.FirstOrDefault(p => p.Id == item.Conta.PessoaId)
                    ?? new OpcaoFiltroContaReceber(item.Conta.PessoaId, item.Conta.Pessoa.Nome);
        }
        else
        {
            _contasSelecionadas.Remove(item.Conta.Id);
        }

        OnPropertyChanged(nameof(TotalSelecionado));
        OnPropertyChanged(nameof(PodeReceber));
        ReceberSelecionadasCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Rebuilds the person and event choices from _opcoes, sorted by name with duplicates removed
    /// by id, and keeps the current selections.
    /// </summary>
    private void AtualizarOpcoesFiltros()
    {
        var pessoaId = PessoaSelecionada?.Id;
        var festaId = _festaSelecionadaId;
        var pessoaAtual = PessoaSelecionada;
        var festaAtual = FestaSelecionada;

        PessoasDisponiveis.Clear();
        foreach (var opcao in _opcoes
            .Select(o => new OpcaoFiltroContaReceber(o.PessoaId, o.PessoaNome))
            .DistinctBy(o => o.Id)
            .OrderBy(o => o.Nome))
        {
            PessoasDisponiveis.Add(opcao);
        }

        // A selected person missing from the new options is put first so the selection stays
        // visible.
        if (pessoaAtual is not null && PessoasDisponiveis.All(p => p.Id != pessoaAtual.Id))
            PessoasDisponiveis.Insert(0, pessoaAtual);

        FestasDisponiveis.Clear();
        foreach (var opcao in _opcoes
            .Select(o => new OpcaoFiltroContaReceber(o.FestaId, o.FestaNome))
            .DistinctBy(o => o.Id)
            .OrderBy(o => o.Nome))
        {
            FestasDisponiveis.Add(opcao);
        }

        if (festaAtual is not null && FestasDisponiveis.All(f => f.Id != festaAtual.Id))
            FestasDisponiveis.Insert(0, festaAtual);

        // The backing fields point the selections at the matching instances in the rebuilt lists;
        // any setter reached while these notifications are raised does not start a reload.
        _suprimirAtualizacao = true;
        try
        {
            _pessoaSelecionada = PessoasDisponiveis.FirstOrDefault(p => p.Id == pessoaId);
            _festaSelecionada = FestasDisponiveis.FirstOrDefault(f => f.Id == festaId);
            OnPropertyChanged(nameof(PessoaSelecionada));
            OnPropertyChanged(nameof(FestaSelecionada));
        }
        finally
        {
            _suprimirAtualizacao = false;
        }

        // The typed search text is applied again to the new lists.
        AtualizarListasFiltros();
    }

    private void AtualizarListasFiltros()
    {
        FiltrarPessoas();
        FiltrarFestas();
    }

    /// <summary>
    /// Blank text shows every person; otherwise a trimmed, case-insensitive substring match on the
    /// name in the current culture.
    /// </summary>
    private void FiltrarPessoas()
    {
        if (string.IsNullOrWhiteSpace(PessoaFiltroTexto))
        {
            PessoasFiltradas = new ObservableCollection<OpcaoFiltroContaReceber>(PessoasDisponiveis);
            return;
        }

        var filtro = PessoaFiltroTexto.Trim();
        PessoasFiltradas = new ObservableCollection<OpcaoFiltroContaReceber>(
            PessoasDisponiveis.Where(p => p.Nome.Contains(filtro, StringComparison.CurrentCultureIgnoreCase)));
    }

    /// <summary>
    /// Same rule as FiltrarPessoas, applied to events.
    /// </summary>
    private void FiltrarFestas()
    {
        if (string.IsNullOrWhiteSpace(FestaFiltroTexto))
        {
            FestasFiltradas = new ObservableCollection<OpcaoFiltroContaReceber>(FestasDisponiveis);
            return;
        }

        var filtro = FestaFiltroTexto.Trim();
        FestasFiltradas = new ObservableCollection<OpcaoFiltroContaReceber>(
            FestasDisponiveis.Where(p => p.Nome.Contains(filtro, StringComparison.CurrentCultureIgnoreCase)));
    }
}
