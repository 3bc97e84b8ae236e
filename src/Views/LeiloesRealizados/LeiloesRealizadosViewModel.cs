/*
 * Drives a screen that lists completed auctions for a date range, 50 rows per page, with cascading
 * filter lists, totals, reports and reprints. A search parses the dates into a filter with no
 * selections, cancels any earlier work, clears selections and totals, shows page 1, and then loads
 * the count, totals and filter options in the background. After that first search, changing a
 * selection rebuilds the filter lists from the stored option rows and reloads page 1 with fresh
 * totals. Two cancellation sources make a newer load supersede an older one. `_filtroAlterado`
 * stops the background load from overwriting totals that a later filtered load has already set.
 */
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Impressoes;
using PrinoZo.Models;
using PrinoZo.Services.Printing;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace PrinoZo.Views.LeiloesRealizados;

public class LeiloesRealizadosViewModel : ViewModelBase
{
    /// <summary>
    /// Rows per page, passed to the repository and used for the page count: 120 records give
    /// ceil(120 / 50) = 3 pages.
    /// </summary>
    private const int TamanhoPagina = 50;

    private readonly IFestaLeilaoRepository _repository;
    private readonly IPrintQueue _printQueue;
    /// <summary>
    /// Option rows from the last background load, one row per combination of festa, prenda,
    /// arrematador and lote. All four filter lists are built from these rows, so the lists stay
    /// empty until the rows arrive.
    /// </summary>
    private readonly List<LeilaoRealizadoOpcao> _opcoes = new();

    /// <summary>
    /// Belongs to the current page load. Each new page load or search cancels the previous one, so
    /// only the newest load's results reach the screen.
    /// </summary>
    private CancellationTokenSource? _consultaCts;
    // The search's background load of count, totals and options: only a new search cancels it.
    private CancellationTokenSource? _complementosCts;
    /// <summary>
    /// Set by the first search. Before that, paging and filter changes do not query anything.
    /// </summary>
    private bool _consultaExecutada;
    // The dates of the last search, and whether a load with other filters or dates has run since.
    private (string Inicio, string Termino) _periodoBuscado;
    private bool _filtroAlterado;
    /// <summary>
    /// Set while LimparSelecoes resets several filters, so each setter's change does not start its
    /// own reload.
    /// </summary>
    private bool _suprimirAtualizacao;
    private ObservableCollection<LeilaoRealizadoItem> _resultadoFiltrados = new();
    private ObservableCollection<OpcaoFiltroLeilao> _prendasFiltradas = new();
    private ObservableCollection<OpcaoFiltroLeilao> _festasFiltradas = new();
    private ObservableCollection<OpcaoFiltroLeilao> _pessoasFiltradas = new();
    private ObservableCollection<string> _lotesFiltradas = new();
    private decimal _totalListado;
    private decimal _totalPrincipal;
    private decimal _totalDiversos;
    public ObservableCollection<LeilaoRealizadoItem> ResultadoFiltrados
    {
        get => _resultadoFiltrados;
        private set => SetProperty(ref _resultadoFiltrados, value);
    }

    public ObservableCollection<OpcaoFiltroLeilao> PrendasFiltradas
    {
        get => _prendasFiltradas;
        private set => SetProperty(ref _prendasFiltradas, value);
    }

    public ObservableCollection<OpcaoFiltroLeilao> FestasFiltradas
    {
        get => _festasFiltradas;
        private set => SetProperty(ref _festasFiltradas, value);
    }

    public ObservableCollection<OpcaoFiltroLeilao> PessoasFiltradas
    {
        get => _pessoasFiltradas;
        private set => SetProperty(ref _pessoasFiltradas, value);
    }

    public ObservableCollection<string> LotesFiltradas
    {
        get => _lotesFiltradas;
        private set => SetProperty(ref _lotesFiltradas, value);
    }

    public decimal TotalListado
    {
        get => _totalListado;
        private set => SetProperty(ref _totalListado, value);
    }

    public decimal TotalPrincipal
    {
        get => _totalPrincipal;
        private set => SetProperty(ref _totalPrincipal, value);
    }

    public decimal TotalDiversos
    {
        get => _totalDiversos;
        private set => SetProperty(ref _totalDiversos, value);
    }

    /// <summary>
    /// Every value of the type enum, offered as the choices for TipoSelecionado.
    /// </summary>
    public static IEnumerable<TipoPrendaFiltro> Tipos => System.Enum.GetValues<TipoPrendaFiltro>();
    private TipoPrendaFiltro _tipoSelecionado = TipoPrendaFiltro.Ambos;
    public TipoPrendaFiltro TipoSelecionado
    {
        get => _tipoSelecionado;
        set
        {
            // SetProperty returns false when the value is unchanged, so choosing the same option
            // again does not reload.
            if (!SetProperty(ref _tipoSelecionado, value))
                return;

            // The lists are rebuilt before the reload, so the prenda, arrematador and lote lists
            // narrow to the new type at once.
            AtualizarListasFiltros();
            SolicitarAtualizacao();
        }
    }

    private OpcaoFiltroLeilao? _prendaSelecionada;
    private string _prendaFiltroTexto = string.Empty;
    /// <summary>
    /// Selecting a prenda narrows the arrematador and lote lists. The prenda list itself ignores
    /// this selection, so the other prendas remain selectable.
    /// </summary>
    public OpcaoFiltroLeilao? PrendaSelecionada
    {
        get => _prendaSelecionada;
        set
        {
            if (!SetProperty(ref _prendaSelecionada, value))
                return;

            AtualizarListasFiltros();
            SolicitarAtualizacao();
        }
    }

    /// <summary>
    /// The text only narrows the prenda drop-down list and starts no query.
    /// </summary>
    public string PrendaFiltroTexto
    {
        get => _prendaFiltroTexto;
        set
        {
            if (SetProperty(ref _prendaFiltroTexto, value))
                FiltrarPrendas();
        }
    }

    private OpcaoFiltroLeilao? _pessoaSelecionada;
    private string _pessoaFiltroTexto = string.Empty;
    /// <summary>
    /// No list depends on the arrematador, so this selection narrows only the query, not the other
    /// lists.
    /// </summary>
    public OpcaoFiltroLeilao? PessoaSelecionada
    {
        get => _pessoaSelecionada;
        set
        {
            if (!SetProperty(ref _pessoaSelecionada, value))
                return;

            AtualizarListasFiltros();
            SolicitarAtualizacao();
        }
    }

    public string PessoaFiltroTexto
    {
        get => _pessoaFiltroTexto;
        set
        {
            if (SetProperty(ref _pessoaFiltroTexto, value))
                FiltrarPessoas();
        }
    }

    private OpcaoFiltroLeilao? _festaSelecionada;
    /// <summary>
    /// The festa narrows the prenda, arrematador and lote lists. FiltrarFestas ignores it, so every
    /// festa in the options stays listed.
    /// </summary>
    public OpcaoFiltroLeilao? FestaSelecionada
    {
        get => _festaSelecionada;
        set
        {
            if (!SetProperty(ref _festaSelecionada, value))
                return;

            AtualizarListasFiltros();
            SolicitarAtualizacao();
        }
    }

    private string? _loteSelecionado;
    /// <summary>
    /// Unlike the other selections, this setter does not rebuild the lists, because no list depends
    /// on the lote.
    /// </summary>
    public string? LoteSelecionado
    {
        get => _loteSelecionado;
        set
        {
            if (SetProperty(ref _loteSelecionado, value))
                SolicitarAtualizacao();
        }
    }

    private string _festaFiltroTexto = string.Empty;
    public string FestaFiltroTexto
    {
        get => _festaFiltroTexto;
        set
        {
            if (SetProperty(ref _festaFiltroTexto, value))
                FiltrarFestas();
        }
    }

    private string _loteFiltroTexto = string.Empty;
    public string LoteFiltroTexto
    {
        get => _loteFiltroTexto;
        set
        {
            if (SetProperty(ref _loteFiltroTexto, value))
                FiltrarLotes();
        }
    }

    public static IEnumerable<OrdemLeiloes> Ordem => System.Enum.GetValues<OrdemLeiloes>();
    private OrdemLeiloes _ordemSelecionada = OrdemLeiloes.Sequência;
    /// <summary>
    /// A new ordering reloads page 1 with totals, because the ordering is part of the filter.
    /// </summary>
    public OrdemLeiloes OrdemSelecionada
    {
        get => _ordemSelecionada;
        set
        {
            if (SetProperty(ref _ordemSelecionada, value))
                SolicitarAtualizacao();
        }
    }

    private bool _estaCarregando;
    public bool EstaCarregando
    {
        get => _estaCarregando;
        private set => SetProperty(ref _estaCarregando, value);
    }

    /// <summary>
    /// Starts at day 01 of the current month, written as dd/MM/yyyy in the invariant culture.
    /// CriarFiltro parses it back with the same pattern.
    /// </summary>
    private string _dataInicio = new DateTime(
        DateTime.Today.Year,
        DateTime.Today.Month,
        1)
        .ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
    /// <summary>
    /// Editing a date starts no query. The new date takes effect on the next search or page load,
    /// and the page load then also recalculates the totals.
    /// </summary>
    public string DataInicio
    {
        get => _dataInicio;
        set => SetProperty(ref _dataInicio, value);
    }

    /// <summary>
    /// DaysInMonth gives the last day of the current month, for example 29 for February in a leap
    /// year.
    /// </summary>
    private string _dataTermino = new DateTime(
        DateTime.Today.Year,
        DateTime.Today.Month,
        DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month))
        .ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
    public string DataTermino
    {
        get => _dataTermino;
        set => SetProperty(ref _dataTermino, value);
    }

    public AsyncRelayCommand BuscaCommand { get; }

    private int _paginaAtual = 1;
    /// <summary>
    /// DescricaoPaginacao is computed from this value, so the setter also raises a change for it.
    /// TotalPaginas and TotalRegistros do the same.
    /// </summary>
    public int PaginaAtual
    {
        get => _paginaAtual;
        private set
        {
            if (SetProperty(ref _paginaAtual, value))
                OnPropertyChanged(nameof(DescricaoPaginacao));
        }
    }

    private int _totalPaginas = 1;
    public int TotalPaginas
    {
        get => _totalPaginas;
        private set
        {
            if (SetProperty(ref _totalPaginas, value))
                OnPropertyChanged(nameof(DescricaoPaginacao));
        }
    }

    private int _totalRegistros;
    public int TotalRegistros
    {
        get => _totalRegistros;
        private set
        {
            if (SetProperty(ref _totalRegistros, value))
                OnPropertyChanged(nameof(DescricaoPaginacao));
        }
    }

    /// <summary>
    /// N0 formats the numbers with the current culture's group separator, for example 1.234 or
    /// 1,234 registros depending on the culture.
    /// </summary>
    public string DescricaoPaginacao => $"Página {PaginaAtual:N0} de {TotalPaginas:N0} • {TotalRegistros:N0} registro(s)";
    public AsyncRelayCommand PaginaAnteriorCommand { get; }
    public AsyncRelayCommand ProximaPaginaCommand { get; }
    public AsyncRelayCommand ImprimirCommand { get; }
    public AsyncRelayCommand ExportarPdfCommand { get; }
    public AsyncRelayCommand RelatorioPrendasCommand { get; }
    public AsyncRelayCommand ReimprimirPromissoriaCommand { get; }
    public AsyncRelayCommand ReimprimirComprovanteCommand { get; }
    public RelayCommand LimpaFiltrosCommand { get; }

    public LeiloesRealizadosViewModel(IFestaLeilaoRepository repository, IPrintQueue printQueue)
    {
        _repository = repository;
        _printQueue = printQueue;

        BuscaCommand = new AsyncRelayCommand(
            Busca,
            PodeBuscar);

        // Page navigation keeps the totals from the last summary, since the filter is unchanged
        // (dates edited since the search make CarregarPaginaAsync bring new totals).
        PaginaAnteriorCommand = new AsyncRelayCommand(
            async _ => await CarregarPaginaAsync(PaginaAtual - 1, recalcularResumo: false),
            _ => !EstaCarregando && PaginaAtual > 1);

        ProximaPaginaCommand = new AsyncRelayCommand(
            async _ => await CarregarPaginaAsync(PaginaAtual + 1, recalcularResumo: false),
            _ => !EstaCarregando && PaginaAtual < TotalPaginas);

        ImprimirCommand = new AsyncRelayCommand(
            Imprimir,
            PodeGerarRelatorio);

	ExportarPdfCommand = new AsyncRelayCommand(
            ExportarPdf,
            PodeGerarRelatorio);

        RelatorioPrendasCommand = new AsyncRelayCommand(
            GerarRelatorioPrendas,
            PodeGerarRelatorio);

        // The reprint commands are always enabled. A missing row or printer is reported by the
        // handler itself.
        ReimprimirPromissoriaCommand = new AsyncRelayCommand(
            ReimprimirPromissoria,
            b => true);

        ReimprimirComprovanteCommand = new AsyncRelayCommand(
            ReimprimirComprovante,
            b => true);

        LimpaFiltrosCommand = new RelayCommand(LimpaFiltros);

        // Links properties to the commands that are re-evaluated when those properties change. The
        // dates and the loading flag control searching, and the loading flag also controls paging
        // and the three reports.
        RegisterCommandForProperty(nameof(DataInicio), BuscaCommand);
        RegisterCommandForProperty(nameof(DataTermino), BuscaCommand);
        RegisterCommandForProperty(nameof(TotalListado), ImprimirCommand);
        RegisterCommandForProperty(nameof(TotalListado), ExportarPdfCommand);
        RegisterCommandForProperty(nameof(TotalListado), RelatorioPrendasCommand);
        RegisterCommandForProperty(nameof(EstaCarregando), BuscaCommand);
        RegisterCommandForProperty(nameof(EstaCarregando), PaginaAnteriorCommand);
        RegisterCommandForProperty(nameof(EstaCarregando), ProximaPaginaCommand);
        RegisterCommandForProperty(nameof(EstaCarregando), ImprimirCommand);
        RegisterCommandForProperty(nameof(EstaCarregando), ExportarPdfCommand);
        RegisterCommandForProperty(nameof(EstaCarregando), RelatorioPrendasCommand);
    }

    /// <summary>
    /// Only checks that each date has ten characters. The real validation is ParseExact in
    /// CriarFiltro, whose FormatException Busca turns into a warning. A ten-character text with day
    /// 31 in February passes here but fails there.
    /// </summary>
    private bool PodeBuscar(object b)
        => DataInicio.Length == 10
           && DataTermino.Length == 10
           && !EstaCarregando;

    private async Task Busca(object _)
    {
        // With no logged-in user, the search does nothing.
        if (Program.Usuario is null)
            return;

        // Starts as the default token, which cannot be cancelled. If CriarFiltro throws before a
        // real token exists, the finally block can still tell that nothing superseded this search.
        var token = default(CancellationToken);

        try
        {
            // Built before anything is cancelled or cleared, so invalid dates leave the current
            // results, selections and running loads untouched. Selections are left out because
            // they are cleared a few lines below.
            var filtroBase = CriarFiltro(incluirSelecionados: false);
            token = IniciarNovaConsulta();
            // Cancels the background load of the previous search, so its count, totals and options
            // cannot land on this search's screen.
            _complementosCts?.Cancel();
            _complementosCts?.Dispose();
            _complementosCts = new();
            var tokenComplementos = _complementosCts.Token;

            EstaCarregando = true;
            // atualizarPagina false, together with the suppression flag, keeps the cleared
            // selections from starting reloads; this method loads the page itself.
            LimparSelecoes(atualizarPagina: false);
            // The totals stay at zero until the background load fills them in. Reports remain
            // disabled meanwhile, since PodeGerarRelatorio requires TotalRegistros above zero.
            LimparResumoEPaginacao();
            // Recorded before the await, so a selection changed during the load starts a reload
            // that supersedes this one.
            _consultaExecutada = true;
            _periodoBuscado = (DataInicio, DataTermino);
            _filtroAlterado = false;

            // No totals here: they come from the background load. After the reset TotalPaginas is
            // 1, so page 1 never takes the page-out-of-range branch.
            await CarregarPaginaCoreAsync(pagina: 1, token, recalcularResumo: false, filtroBase);
            // Cleared before the background load starts, so the first page is usable while the
            // count and options are still loading.
            EstaCarregando = false;

            // Not awaited. CarregarComplementosAsync catches its own exceptions, so the discarded
            // task cannot fault unobserved.
            _ = CarregarComplementosAsync(filtroBase, tokenComplementos);
        }
        catch (OperationCanceledException)
        {
            // O usuário solicitou outra pesquisa antes do retorno desta.
        }
        catch (FormatException)
        {
            MessageBox.Show(
                "Informe datas válidas no formato dd/MM/aaaa.",
                "Atenção",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, $"{nameof(BuscaCommand)}: {nameof(LeiloesRealizadosViewModel)}");
            MessageBox.Show(
                "Não foi possível carregar os leilões realizados.",
                "Erro",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        finally
        {
            // If a newer search or page load cancelled this token, that load now owns the loading
            // flag, so the flag is left as is. If the dates failed to parse, no token exists and
            // the flag is cleared.
            if (!token.CanBeCanceled || !token.IsCancellationRequested)
                EstaCarregando = false;
        }
    }

    /// <summary>
    /// Runs after the first page is shown. The count comes first so paging can be enabled early,
    /// then totals and filter options load in parallel. Each stage checks the token before applying
    /// its results, so a superseded search never overwrites newer values; paging does not cancel
    /// it, and after a load with other filters or dates only the options still apply. Failures are
    /// only logged, because the page is already visible.
    /// </summary>
    private async Task CarregarComplementosAsync(LeilaoRealizadoFiltro filtro, CancellationToken token)
    {
        try
        {
            // The count is awaited on its own before the other queries start, so the page count
            // and the paging buttons appear without waiting for the heavier queries.
            var contagemTask = MedirConsultaAsync(
                "contagem",
                () => _repository.ContarRealizadosAsync(filtro, token));

            await contagemTask;
            token.ThrowIfCancellationRequested();
            // `_filtroAlterado` means a filtered or re-dated load ran after the search and applied
            // its own count. The count of the unfiltered search would be wrong there, so it is
            // skipped.
            if (!_filtroAlterado)
                AplicarQuantidade(contagemTask.Result);

            var resumoTask = MedirConsultaAsync(
                "totais",
                () => _repository.ObterResumoRealizadosAsync(filtro, token));

            var opcoesTask = MedirConsultaAsync(
                "opções de filtros",
                () => _repository.ListarOpcoesRealizadosAsync(filtro, token));

            // Totals and options run concurrently. WhenAll waits for both, so a failure in either
            // reaches the catch below only after both finish.
            await Task.WhenAll(resumoTask, opcoesTask);
            token.ThrowIfCancellationRequested();

            if (!_filtroAlterado)
                AplicarResumo(resumoTask.Result);
            // Replaced in place, not appended, so a repeated load leaves no duplicate rows. The
            // lists are then rebuilt against the current selections.
            _opcoes.Clear();
            _opcoes.AddRange(opcoesTask.Result);
            AtualizarListasFiltros();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, $"{nameof(CarregarComplementosAsync)}: {nameof(LeiloesRealizadosViewModel)}");
        }
    }

    /// <summary>
    /// Does nothing until a search has run. This serves paging and every filter change.
    /// </summary>
    private async Task CarregarPaginaAsync(int pagina, bool recalcularResumo)
    {
        if (!_consultaExecutada)
            return;

        // Cancels the previous page load, including the first page of a running search, but not
        // that search's background load.
        var token = IniciarNovaConsulta();
        try
        {
            EstaCarregando = true;
            // Includes the current selections. A date edited into invalid text makes ParseExact
            // throw here, and the catch below abandons the load silently.
            var filtro = CriarFiltro();
            // Dates edited since the search make a page a new query, with its own totals.
            recalcularResumo |= (DataInicio, DataTermino) != _periodoBuscado;
            // Once a page brings its own totals, the search's background load must not overwrite
            // them. Example: after a one-month search, the end date is moved back and Next is
            // clicked. The dates no longer match `_periodoBuscado`, so totals are recalculated and
            // the flag is set.
            _filtroAlterado |= recalcularResumo;
            await CarregarPaginaCoreAsync(pagina, token, recalcularResumo, filtro);
        }
        catch (OperationCanceledException)
        {
        }
        catch (FormatException)
        {
            // Invalid dates keep the current page and show no message. The finally block still
            // clears the loading flag.
            return;
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, $"{nameof(CarregarPaginaAsync)}: {nameof(LeiloesRealizadosViewModel)}");
            MessageBox.Show(
                "Não foi possível atualizar a listagem.",
                "Erro",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        finally
        {
            // Clears the loading flag only when no newer load has cancelled this one.
            if (!token.IsCancellationRequested)
                EstaCarregando = false;
        }
    }

    private async Task CarregarPaginaCoreAsync(
        int pagina,
        CancellationToken token,
        bool recalcularResumo,
        LeilaoRealizadoFiltro filtro)
    {
        // Page numbers below 1 are treated as page 1.
        pagina = Math.Max(1, pagina);

        // The page query starts before anything is awaited, so when totals are requested both
        // queries run at the same time.
        var paginaTask = MedirConsultaAsync(
            "página de registros",
            () => _repository.ListarRealizadosAsync(filtro, pagina, TamanhoPagina, false, token));

        var resumoTask = recalcularResumo
            ? MedirConsultaAsync("totais filtrados", () => _repository.ObterResumoRealizadosAsync(filtro, token))
            : null;

        // Waiting on both first means neither task is left running unobserved if the other fails.
        if (resumoTask is not null)
            await Task.WhenAll(paginaTask, resumoTask);

        var resultado = await paginaTask;
        var resumo = resumoTask is null ? null : await resumoTask;
        // Checked after both queries, so a superseded load changes nothing on screen even if its
        // queries finished.
        token.ThrowIfCancellationRequested();

        // Without fresh totals the current page count is used. With them it is recomputed: 70
        // records give ceil(70 / 50) = 2 pages.
        var totalPaginas = resumo is null
            ? TotalPaginas
            : Math.Max(1, (int)Math.Ceiling(resumo.TotalRegistros / (double)TamanhoPagina));

        // The requested page no longer exists, for example page 4 after re-dated totals report 2
        // pages. The totals are applied, then the last page is loaded. That call sees TotalPaginas
        // equal to its page number, so it goes at most one level deep.
        if (pagina > totalPaginas)
        {
            if (resumo is not null)
                AplicarResumo(resumo);

            await CarregarPaginaCoreAsync(totalPaginas, token, recalcularResumo: false, filtro);
            return;
        }

        // A new collection replaces the old one, so the bound list is swapped in a single change
        // notification.
        ResultadoFiltrados = new ObservableCollection<LeilaoRealizadoItem>(resultado.Itens);
        PaginaAtual = pagina;
        // PaginaAtual is not registered with the paging commands, so they are re-evaluated
        // explicitly.
        PaginaAnteriorCommand.RaiseCanExecuteChanged();
        ProximaPaginaCommand.RaiseCanExecuteChanged();

        if (resumo is not null)
            AplicarResumo(resumo);
    }

    /// <summary>
    /// Clearing the options empties all four filter lists until the background load refills them.
    /// The totals drop to zero and the paging resets to page 1 of 1.
    /// </summary>
    private void LimparResumoEPaginacao()
    {
        _opcoes.Clear();
        AtualizarListasFiltros();
        TotalRegistros = 0;
        TotalPaginas = 1;
        PaginaAtual = 1;
        TotalListado = 0;
        TotalPrincipal = 0;
        TotalDiversos = 0;
    }

    private void AplicarResumo(LeiloesRealizadosResumo resumo)
    {
        // Also updates the page count and paging buttons from the summary's record count.
        AplicarQuantidade(resumo.TotalRegistros);
        TotalListado = resumo.Total;
        TotalPrincipal = resumo.TotalPrincipal;
        TotalDiversos = resumo.TotalDiversos;
    }

    private void AplicarQuantidade(int quantidade)
    {
        TotalRegistros = quantidade;
        // At least one page even with no records: 0 records give Max(1, 0) = 1, and 101 records
        // give ceil(2.02) = 3.
        TotalPaginas = Math.Max(1, (int)Math.Ceiling(quantidade / (double)TamanhoPagina));
        PaginaAnteriorCommand.RaiseCanExecuteChanged();
        ProximaPaginaCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Passes the query's result or exception through unchanged. When the query takes 3000 ms or
    /// more, it logs a warning naming the stage. A failing or cancelled query propagates without
    /// that log.
    /// </summary>
    private static async Task<T> MedirConsultaAsync<T>(string etapa, Func<Task<T>> consulta)
    {
        var relogio = Stopwatch.StartNew();
        var resultado = await consulta();
        relogio.Stop();

        if (relogio.ElapsedMilliseconds >= 3000)
            Serilog.Log.Warning(
                "Consulta lenta em LeiloesRealizados: {Etapa} levou {TempoMs} ms",
                etapa,
                relogio.ElapsedMilliseconds);

        return resultado;
    }

    private void SolicitarAtualizacao()
    {
        // Reloads page 1 with recalculated totals without awaiting. It is skipped before the first
        // search and while LimparSelecoes resets a batch of filters.
        if (_consultaExecutada && !_suprimirAtualizacao)
            _ = CarregarPaginaAsync(1, recalcularResumo: true);
    }

    private CancellationToken IniciarNovaConsulta()
    {
        // The old source is cancelled before disposal, so its holder sees the cancellation. The
        // returned token comes from the new source.
        _consultaCts?.Cancel();
        _consultaCts?.Dispose();
        _consultaCts = new();

        return _consultaCts.Token;
    }

    private void LimpaFiltros(object b)
    {
        // Unlike a search, this also resets the ordering, and it ends with one reload.
        LimparSelecoes(atualizarPagina: true);
    }

    private LeilaoRealizadoFiltro CriarFiltro(bool incluirSelecionados = true)
    {
        // ParseExact accepts only dd/MM/yyyy and throws FormatException for anything else, which
        // each caller handles.
        var inicio = DateTime.ParseExact(
            DataInicio,
            "dd/MM/yyyy",
            CultureInfo.InvariantCulture);

        var termino = DateTime.ParseExact(
            DataTermino,
            "dd/MM/yyyy",
            CultureInfo.InvariantCulture);

        // The end bound is exclusive, so records late on the end day still fall before the next
        // midnight and are included. A non-admin user sees only records they created. An admin, or
        // no user, gives no creator restriction. The type filter maps Principal to true, Diversos
        // to false, and Ambos to no restriction.
        return new LeilaoRealizadoFiltro
        {
            DataInicio = inicio,
            DataFimExclusiva = termino.AddDays(1),
            CriadoPor = Program.Usuario?.IsAdmin == false
                ? Program.Usuario.Id
                : null,
            FestaId = incluirSelecionados ? FestaSelecionada?.Id : null,
            PrendaId = incluirSelecionados ? PrendaSelecionada?.Id : null,
            ArrematadorId = incluirSelecionados ? PessoaSelecionada?.Id : null,
            Lote = incluirSelecionados ? LoteSelecionado : null,
            LeilaoPrincipal = incluirSelecionados
                ? TipoSelecionado switch
                {
                    TipoPrendaFiltro.Principal => true,
                    TipoPrendaFiltro.Diversos => false,
                    _ => null
                }
                : null,
            Ordem = OrdemSelecionada
        };
    }

    private void LimparSelecoes(bool atualizarPagina)
    {
        // Restored in a finally block, so a setter that throws cannot leave later reloads
        // suppressed.
        _suprimirAtualizacao = true;
        try
        {
            FestaSelecionada = null;
            FestaFiltroTexto = string.Empty;
            PrendaSelecionada = null;
            PrendaFiltroTexto = string.Empty;
            PessoaSelecionada = null;
            PessoaFiltroTexto = string.Empty;
            LoteSelecionado = null;
            LoteFiltroTexto = string.Empty;
            TipoSelecionado = TipoPrendaFiltro.Ambos;
            // A search keeps the chosen ordering, which its filter already carries; clearing the
            // filters resets it.
            if (atualizarPagina)
                OrdemSelecionada = OrdemLeiloes.Sequência;
            // Setters whose value did not change skip their own rebuild, so the lists are rebuilt
            // once here with every selection cleared.
            AtualizarListasFiltros();
        }
        finally
        {
            _suprimirAtualizacao = false;
        }

        // Runs after the flag is restored, so the cleared filters cause exactly one reload.
        if (atualizarPagina)
            SolicitarAtualizacao();
    }

    private void AtualizarListasFiltros()
    {
        FiltrarFestas();
        FiltrarPrendas();
        FiltrarPessoas();
        FiltrarLotes();
    }

    /// <summary>
    /// Composed lazily over the current selections. The festa and the type always narrow the rows,
    /// and the selected prenda narrows them only when considerarPrenda is true.
    /// </summary>
    private IEnumerable<LeilaoRealizadoOpcao> OpcoesCompativeis(bool considerarPrenda = true)
    {
        IEnumerable<LeilaoRealizadoOpcao> opcoes = _opcoes;

        if (FestaSelecionada is not null)
            opcoes = opcoes.Where(o => o.FestaId == FestaSelecionada.Id);

        opcoes = TipoSelecionado switch
        {
            TipoPrendaFiltro.Principal => opcoes.Where(o => o.LeilaoPrincipal),
            TipoPrendaFiltro.Diversos => opcoes.Where(o => !o.LeilaoPrincipal),
            _ => opcoes
        };

        if (considerarPrenda && PrendaSelecionada is not null)
            opcoes = opcoes.Where(o => o.PrendaId == PrendaSelecionada.Id);

        return opcoes;
    }

    private void FiltrarFestas()
    {
        // DistinctBy keeps the first name seen for each festa id. The list is filtered only by the
        // typed text, never by the other selections.
        var festas = _opcoes
            .Select(o => new OpcaoFiltroLeilao(o.FestaId, o.FestaNome))
            .DistinctBy(o => o.Id)
            .OrderBy(o => o.Nome);

        FestasFiltradas = new ObservableCollection<OpcaoFiltroLeilao>(
            FiltrarPorTexto(festas, FestaFiltroTexto));
    }

    private void FiltrarPrendas()
    {
        // Ignores the selected prenda, so the list keeps every prenda that matches the festa and
        // type. Each option also carries the prenda's type.
        var prendas = OpcoesCompativeis(considerarPrenda: false)
            .Select(o => new OpcaoFiltroLeilao(o.PrendaId, o.PrendaNome, o.TipoPrenda))
            .DistinctBy(o => o.Id)
            .OrderBy(o => o.Nome);

        PrendasFiltradas = new ObservableCollection<OpcaoFiltroLeilao>(
            FiltrarPorTexto(prendas, PrendaFiltroTexto));
    }

    private void FiltrarPessoas()
    {
        // Narrowed by festa, type and prenda. The selected arrematador narrows nothing.
        var pessoas = OpcoesCompativeis()
            .Select(o => new OpcaoFiltroLeilao(o.ArrematadorId, o.ArrematadorNome))
            .DistinctBy(o => o.Id)
            .OrderBy(o => o.Nome);

        PessoasFiltradas = new ObservableCollection<OpcaoFiltroLeilao>(
            FiltrarPorTexto(pessoas, PessoaFiltroTexto));
    }

    private void FiltrarLotes()
    {
        // Blank lotes are dropped. Case-insensitive Distinct keeps the first spelling seen, so A1
        // and a1 appear as a single entry.
        var lotes = OpcoesCompativeis()
            .Select(o => o.Lote)
            .Where(lote => !string.IsNullOrWhiteSpace(lote))
            .Distinct(StringComparer.CurrentCultureIgnoreCase)
            .OrderBy(lote => lote);

        // The typed text is trimmed, and text that is only whitespace shows every lote.
        var lotesFiltrados = string.IsNullOrWhiteSpace(LoteFiltroTexto)
            ? lotes
            : lotes.Where(lote => lote.Contains(
                LoteFiltroTexto.Trim(),
                StringComparison.CurrentCultureIgnoreCase));

        LotesFiltradas = new ObservableCollection<string>(lotesFiltrados);
    }

    /// <summary>
    /// Case-insensitive substring match on the trimmed text. Empty or whitespace text returns the
    /// items unchanged.
    /// </summary>
    private static IEnumerable<OpcaoFiltroLeilao> FiltrarPorTexto(
        IEnumerable<OpcaoFiltroLeilao> itens,
        string? texto)
        => string.IsNullOrWhiteSpace(texto)
            ? itens
            : itens.Where(i => i.Nome.Contains(
                texto.Trim(),
                StringComparison.CurrentCultureIgnoreCase));

    /// <summary>
    /// Fetches every matching row without paging or cancellation, using the current dates and
    /// selections, which may differ from the last search. An empty result becomes an
    /// InvalidOperationException, which each report shows as a warning.
    /// </summary>
    private async Task<IReadOnlyList<LeilaoRealizadoItem>> ObterItensRelatorioAsync()
    {
        var itens = await _repository.ListarRealizadosParaRelatorioAsync(CriarFiltro());
        if (itens.Count is 0)
            throw new InvalidOperationException("Nenhum dado para gerar o relatório.");

        return itens;
    }

    private async Task Imprimir(object b)
    {
        try
        {
            // Thrown before the loading flag is set, so the warning appears without a load. The
            // finally block still clears the flag.
            if (Program.ImpressoraA4 is null)
                throw new InvalidOperationException("Impressora A4 não configurada");

            EstaCarregando = true;
            var itens = await ObterItensRelatorioAsync();
            // The using declaration disposes the printer after Visualizar returns.
            using var print = new RelatorioLeilaoPrinter(
                Program.ImpressoraA4,
                itens,
                DataInicio,
                DataTermino,
                FestaSelecionada?.Nome);

            print.Visualizar();
        }
        catch (InvalidOperationException e)
        {
            MessageBox.Show(
                e.Message,
                "Atenção",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, $"{nameof(ImprimirCommand)}: {nameof(LeiloesRealizadosViewModel)}");
        }
        finally
        {
            EstaCarregando = false;
        }
    }

    private async Task ExportarPdf(object b)
    {
        try
        {
            var caminho = PdfExportHelper.SolicitarCaminhoArquivo(
                $"Relatorio-Leiloes-{DataInicio}-a-{DataTermino}");

            // A cancelled file dialog ends the export before any query. The finally block still
            // clears the loading flag.
            if (caminho is null)
                return;

            EstaCarregando = true;
            var itens = await ObterItensRelatorioAsync();
            // Without a configured A4 printer, a fixed PDF printer name is used, so exporting does
            // not require an A4 printer.
            using var print = new RelatorioLeilaoPrinter(
                Program.ImpressoraA4 ?? "Microsoft Print to PDF",
                itens,
                DataInicio,
                DataTermino,
                FestaSelecionada?.Nome);

            print.ExportarPdf(caminho);

            MessageBox.Show(
                $"PDF exportado com sucesso:\n{caminho}",
                "Exportar PDF",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
        catch (InvalidOperationException e)
        {
            MessageBox.Show(
                e.Message,
                "Atenção",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, $"{nameof(ExportarPdfCommand)}: {nameof(LeiloesRealizadosViewModel)}");
            MessageBox.Show(
                "Não foi possível exportar o relatório em PDF.",
                "Erro",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        finally
        {
            EstaCarregando = false;
        }
    }


    private async Task GerarRelatorioPrendas(object b)
    {
        try
        {
            var caminho = PdfExportHelper.SolicitarCaminhoArquivo(
                $"Relatorio-Prendas-{DataInicio}-a-{DataTermino}");

            if (caminho is null)
                return;

            EstaCarregando = true;
            var itens = await ObterItensRelatorioAsync();
            // The filter description becomes the report's header text, and the PDF is written
            // directly to the chosen path.
            var print = new RelatorioPrendasPrinter(itens, DescreverFiltros());
            print.ExportarPdf(caminho);

            MessageBox.Show(
                $"PDF exportado com sucesso:\n{caminho}",
                "Relatório de Prendas",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
        catch (InvalidOperationException e)
        {
            MessageBox.Show(
                e.Message,
                "Atenção",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, $"{nameof(RelatorioPrendasCommand)}: {nameof(LeiloesRealizadosViewModel)}");
            MessageBox.Show(
                "Não foi possível exportar o relatório de prendas em PDF.",
                "Erro",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        finally
        {
            EstaCarregando = false;
        }
    }

    /// <summary>
    /// Joins the active filters with " | ". Example: with a festa and the Principal type, the
    /// result is Período: … | Festa: name | Tipo: Principal. The type is shown by its enum name.
    /// </summary>
    private string DescreverFiltros()
    {
        var filtros = new List<string>
        {
            $"Período: {DataInicio} a {DataTermino}"
        };

        if (FestaSelecionada is not null)
            filtros.Add($"Festa: {FestaSelecionada.Nome}");
        if (TipoSelecionado is not TipoPrendaFiltro.Ambos)
            filtros.Add($"Tipo: {TipoSelecionado}");
        if (PrendaSelecionada is not null)
            filtros.Add($"Prenda: {PrendaSelecionada.Nome}");
        if (PessoaSelecionada is not null)
            filtros.Add($"Arrematador: {PessoaSelecionada.Nome}");
        if (!string.IsNullOrWhiteSpace(LoteSelecionado))
            filtros.Add($"Lote: {LoteSelecionado}");

        return string.Join(" | ", filtros);
    }

    /// <summary>
    /// TotalRegistros comes from the count, so reports stay disabled until the background count
    /// arrives and whenever the search finds nothing.
    /// </summary>
    private bool PodeGerarRelatorio(object b)
        => TotalRegistros > 0 && !EstaCarregando;

    /// <summary>
    /// The parameter is the chosen row. The full auction is reloaded by its Id, and one copy is
    /// queued on the print queue, not printed here. The loading flag is not used.
    /// </summary>
    private async Task ReimprimirPromissoria(object parameter)
    {
        try
        {
            if (parameter is not LeilaoRealizadoItem item)
                throw new InvalidOperationException("Selecione um leilão para reimprimir a promissória.");

            if (Program.ImpressoraA4 is null)
                throw new InvalidOperationException("Impressora A4 não configurada");

            // A row whose auction no longer exists is reported as a warning, not as an error.
            var leilao = await _repository.BuscarCompletoParaReimpressaoAsync(item.Id)
                ?? throw new InvalidOperationException("O leilão selecionado não foi encontrado.");

            var print = new PromissoriaArremate(Program.ImpressoraA4, leilao);
            _printQueue.Enfileirar(() => print.Imprimir(1), "Reimpressão de promissória");
        }
        catch (InvalidOperationException e)
        {
            MessageBox.Show(
                e.Message,
                "Atenção",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, $"{nameof(ReimprimirPromissoria)}: {nameof(LeiloesRealizadosViewModel)}");
        }
    }

    private async Task ReimprimirComprovante(object parameter)
    {
        try
        {
            if (parameter is not LeilaoRealizadoItem item)
                throw new InvalidOperationException("Selecione um leilão para reimprimir o comprovante.");

            if (Program.ImpressoraTermica is null)
                throw new InvalidOperationException("Impressora Térmica não configurada");

            var leilao = await _repository.BuscarCompletoParaReimpressaoAsync(item.Id)
                ?? throw new InvalidOperationException("O leilão selecionado não foi encontrado.");

            // A principal auction gets its own receipt type. The return keeps the generic receipt
            // from also being queued.
            if (leilao.LeilaoPrincipal)
            {
                var printPrincipal = new ComprovanteArrematePrincipal(Program.ImpressoraTermica, leilao);
                _printQueue.Enfileirar(() => printPrincipal.Imprimir(1), "Reimpressão de comprovante principal");
                return;
            }

            var print = new ComprovanteArremate(Program.ImpressoraTermica, leilao);
            _printQueue.Enfileirar(() => print.Imprimir(1), "Reimpressão de comprovante");
        }
        catch (InvalidOperationException e)
        {
            MessageBox.Show(
                e.Message,
                "Atenção",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, $"{nameof(ReimprimirComprovante)}: {nameof(LeiloesRealizadosViewModel)}");
        }
    }
}
