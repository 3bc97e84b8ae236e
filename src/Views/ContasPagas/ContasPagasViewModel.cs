/*
 * Lists payment history entries in pages of 50, filtered by selected person, festa and
 * TipoPrendaFiltro, and lets a user reverse a payment. CarregarRecebimentosCommand first rebuilds
 * the person and festa option lists for the current user, then loads page 1; changing any selected
 * filter reloads from page 1, and the paging commands move one page at a time inside TotalPaginas.
 * Users who are not admin see only entries they created, both in the option lists and in the page
 * query. Reversing deletes the history entry, clears the receivable's payment date when set, and
 * reloads the current page.
 */
using System.Collections.ObjectModel;
using System.Windows;
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Models;
using PrinoZo.Services.Navigation;

namespace PrinoZo.Views.ContasPagas;

public class ContasPagasViewModel : ViewModelBase
{
    private readonly INavigationService _navigationService;
    private readonly IContaReceberRepository _contaReceberRepository;
    private readonly IContaReceberHistoricoRepository _historicoRepository;
    private readonly IFestaLeilaoRepository _festaLeilaoRepository;
    private readonly IFestaPrendaSeparadaRepository _festaPrendaSeparadaRepository;

    /// <summary>
    /// Every TipoPrendaFiltro value, in declaration order, built fresh on each read.
    /// </summary>
    public static IEnumerable<TipoPrendaFiltro> Tipos =>
        Enum.GetValues(typeof(TipoPrendaFiltro)).Cast<TipoPrendaFiltro>();

    /// <summary>
    /// Starts at Ambos, which CarregarPaginaAsync treats as no type filter.
    /// </summary>
    private TipoPrendaFiltro _tipoSelecionado = TipoPrendaFiltro.Ambos;
    public TipoPrendaFiltro TipoSelecionado
    {
        get => _tipoSelecionado;
        set
        {
            // SetProperty returns false for an equal value, so picking the same type again
            // triggers no reload; the reload is not awaited and its errors are logged inside
            // CarregarPaginaAsync.
            if (SetProperty(ref _tipoSelecionado, value))
            {
                _ = CarregarPrimeiraPaginaAsync();
            }
        }
    }

    /// <summary>
    /// Plain auto-property; every method that sets it raises OnPropertyChanged itself.
    /// </summary>
    public bool EstaCarregando { get; set; }

    private ObservableCollection<ContaReceberHistorico> _recebimentosFiltrados = [];
    public ObservableCollection<ContaReceberHistorico> RecebimentosFiltrados
    { get => _recebimentosFiltrados; set => SetProperty(ref _recebimentosFiltrados, value); }

    public string Titulo { get; } = "Contas Pagas";

    /// <summary>
    /// PessoasDisponiveis holds every option from the last load and is edited in place, while
    /// PessoasFiltradas is replaced with a new narrowed copy each time the text changes.
    /// </summary>
    public ObservableCollection<OpcaoFiltro> PessoasDisponiveis { get; } = [];
    private ObservableCollection<OpcaoFiltro> _pessoasFiltradas = [];
    public ObservableCollection<OpcaoFiltro> PessoasFiltradas
    { get => _pessoasFiltradas; set => SetProperty(ref _pessoasFiltradas, value); }

    private OpcaoFiltro? _pessoaSelecionada;
    public OpcaoFiltro? PessoaSelecionada
    {
        get => _pessoaSelecionada;
        set
        {
            // A new selection, including null to clear the filter, restarts at page 1 with the
            // filter applied.
            if (SetProperty(ref _pessoaSelecionada, value))
            {
                _ = CarregarPrimeiraPaginaAsync();
            }
        }
    }

    private string _pessoaFiltroTexto = string.Empty;
    public string PessoaFiltroTexto
    {
        get => _pessoaFiltroTexto;
        set
        {
            // Typing only narrows the option list; it runs no query until a person is actually
            // selected.
            if (SetProperty(ref _pessoaFiltroTexto, value))
            {
                FiltrarPessoas();
            }
        }
    }

    public ObservableCollection<OpcaoFiltro> FestasDisponiveis { get; } = [];
    private ObservableCollection<OpcaoFiltro> _festasFiltradas = [];
    public ObservableCollection<OpcaoFiltro> FestasFiltradas
    { get => _festasFiltradas; set => SetProperty(ref _festasFiltradas, value); }

    private OpcaoFiltro? _festaSelecionada;
    public OpcaoFiltro? FestaSelecionada
    {
        get => _festaSelecionada;
        set
        {
            if (SetProperty(ref _festaSelecionada, value))
            {
                _ = CarregarPrimeiraPaginaAsync();
            }
        }
    }

    private string _festaFiltroTexto = string.Empty;
    public string FestaFiltroTexto
    {
        get => _festaFiltroTexto;
        set
        {
            // Same as the person text: only the festa option list is narrowed.
            if (SetProperty(ref _festaFiltroTexto, value))
            {
                FiltrarFestas();
            }
        }
    }

    public AsyncRelayCommand CarregarRecebimentosCommand { get; }

    public AsyncRelayCommand EstornarPagamentoCommand { get; }

    public AsyncRelayCommand PaginaAnteriorCommand { get; }
    public AsyncRelayCommand ProximaPaginaCommand { get; }
    /// <summary>
    /// Pages are numbered from 1.
    /// </summary>
    private int _paginaAtual = 1;
    public int PaginaAtual
    {
        get => _paginaAtual;
        private set
        {
            // Both flags depend on the current page, so both are announced whenever it changes.
            if (SetProperty(ref _paginaAtual, value))
            {
                OnPropertyChanged(nameof(TemPaginaAnterior));
                OnPropertyChanged(nameof(TemProximaPagina));
            }
        }
    }

    private int _totalPaginas = 1;
    public int TotalPaginas
    {
        get => _totalPaginas;
        private set
        {
            // The value is clamped to at least 1, so a result of 0 still shows page 1 of 1 with
            // TemProximaPagina false.
            if (SetProperty(ref _totalPaginas, Math.Max(1, value)))
            {
                OnPropertyChanged(nameof(TemProximaPagina));
            }
        }
    }

    /// <summary>
    /// E.g. page 2 of 3 gives both flags true; page 3 of 3 gives TemPaginaAnterior true and
    /// TemProximaPagina false.
    /// </summary>
    public bool TemPaginaAnterior => PaginaAtual > 1;
    public bool TemProximaPagina => PaginaAtual < TotalPaginas;

    public ContasPagasViewModel(
        IContaReceberRepository contaReceberRepository,
        IContaReceberHistoricoRepository historicoRepository,
        IFestaLeilaoRepository festaLeilaoRepository,
        IFestaPrendaSeparadaRepository festaPrendaSeparadaRepository,
        INavigationService navigationService)
    {
        _contaReceberRepository = contaReceberRepository;
        _historicoRepository = historicoRepository;
        _festaLeilaoRepository = festaLeilaoRepository;
        _festaPrendaSeparadaRepository = festaPrendaSeparadaRepository;
        _navigationService = navigationService;

        CarregarRecebimentosCommand = new AsyncRelayCommand(
        b => CarregarRecebimentosAsync(b!));

        EstornarPagamentoCommand = new AsyncRelayCommand(
        e => EstornarPagamento(e as ContaReceberHistorico));

        PaginaAnteriorCommand = new AsyncRelayCommand(
        _ => MudarPaginaAsync(PaginaAtual - 1),
        _ => TemPaginaAnterior);

        ProximaPaginaCommand = new AsyncRelayCommand(
        _ => MudarPaginaAsync(PaginaAtual + 1),
        _ => TemProximaPagina);

        // Each paging command depends on both PaginaAtual and TotalPaginas, so each is registered
        // against both properties.
        RegisterCommandForProperty(nameof(PaginaAtual), PaginaAnteriorCommand);
        RegisterCommandForProperty(nameof(PaginaAtual), ProximaPaginaCommand);
        RegisterCommandForProperty(nameof(TotalPaginas), PaginaAnteriorCommand);
        RegisterCommandForProperty(nameof(TotalPaginas), ProximaPaginaCommand);
    }

    /// <summary>
    /// Blank text restores a copy of every option; otherwise the trimmed text is matched anywhere
    /// in the name, ignoring case under the current culture, e.g. " ana " matches "Mariana".
    /// </summary>
    void FiltrarPessoas()
    {
        if (string.IsNullOrWhiteSpace(PessoaFiltroTexto))
        {
            PessoasFiltradas = [.. PessoasDisponiveis];
            return;
        }

        var filtro = PessoaFiltroTexto.Trim().ToLower();
        PessoasFiltradas =
        [
            .. PessoasDisponiveis
                .Where(p => p.Nome.Contains(filtro, StringComparison.CurrentCultureIgnoreCase))
        ];
    }

    /// <summary>
    /// Same rule as FiltrarPessoas, applied to festa names.
    /// </summary>
    void FiltrarFestas()
    {
        if (string.IsNullOrWhiteSpace(FestaFiltroTexto))
        {
            FestasFiltradas = [.. FestasDisponiveis];
            return;
        }

        var filtro = FestaFiltroTexto.Trim().ToLower();
        FestasFiltradas =
        [
            .. FestasDisponiveis.Where(p =>
                p.Nome.Contains(filtro, StringComparison.CurrentCultureIgnoreCase))
        ];
    }

    /// <summary>
    /// Options are replaced in place and the current text is applied again, so a filter typed
    /// before the load still narrows the new list.
    /// </summary>
    public void CarregarPessoas(IEnumerable<OpcaoFiltro> pessoas)
    {
        PessoasDisponiveis.Clear();

        foreach (var item in pessoas)
        {
            PessoasDisponiveis.Add(item);
        }

        FiltrarPessoas();
    }

    public void CarregarFestas(IEnumerable<OpcaoFiltro> festas)
    {
        FestasDisponiveis.Clear();

        foreach (var item in festas)
        {
            FestasDisponiveis.Add(item);
        }

        FiltrarFestas();
    }

    /// <summary>
    /// Full refresh: back to page 1, rebuild both option lists, then fetch the page.
    /// </summary>
    async Task CarregarRecebimentosAsync(object b)
    {
        PaginaAtual = 1;

        await CarregarFiltrosAsync();
        await CarregarPaginaAsync();
    }

    /// <summary>
    /// Used by the filter setters so that any filter change shows the first page of the new result.
    /// </summary>
    async Task CarregarPrimeiraPaginaAsync()
    {
        PaginaAtual = 1;
        await CarregarPaginaAsync();
    }

    /// <summary>
    /// Targets outside 1..TotalPaginas are ignored, e.g. 0 from page 1 or 4 when there are 3 pages,
    /// leaving the current page and list as they are.
    /// </summary>
    async Task MudarPaginaAsync(int pagina)
    {
        if (pagina < 1 || pagina > TotalPaginas)
        {
            return;
        }

        PaginaAtual = pagina;
        await CarregarPaginaAsync();
    }

    async Task CarregarFiltrosAsync()
    {
        // With no user logged in the option lists are left untouched.
        var usuario = Program.Usuario;
        if (usuario is null)
        {
            return;
        }

        // Null for admins and the user's own Id otherwise, the same split CarregarPaginaAsync
        // applies through CreatedBy.
        Guid? criadoPor = usuario.IsAdmin ? null : usuario.Id;

        // The two lists are fetched one after the other, and both option lists are replaced only
        // after both fetches return.
        var pessoas = await _historicoRepository
            .ListarPessoasComPagamentosAsync(criadoPor);

        var festas = await _historicoRepository
            .ListarFestasComPagamentosAsync(criadoPor);

        CarregarPessoas(pessoas);
        CarregarFestas(festas);
    }

    async Task CarregarPaginaAsync()
    {
        // Page size; ListarTodosAsync returns this page's entries together with the total assigned
        // to TotalPaginas.
        const int tamanho = 50;
        try
        {
            var usuario = Program.Usuario;
            // Returns before the loading flag is set; the finally below still sets it to false.
            if (usuario is null)
            { return; }

            EstaCarregando = true;
            OnPropertyChanged(nameof(EstaCarregando));

            var (historicoPagamentos, total) = await _historicoRepository.ListarTodosAsync(
                PaginaAtual,
                tamanho,
                query =>
                {
                    if (!usuario.IsAdmin)
                        query = query.Where(e => e.CreatedBy == usuario.Id);

                    if (FestaSelecionada != null)
                        query = query.Where(e => e.ContaReceber.FestaLeilao.FestaId == FestaSelecionada.Id);

                    if (PessoaSelecionada != null)
                        query = query.Where(e => e.ContaReceber.PessoaId == PessoaSelecionada.Id);

                    // Diversos keeps entries whose prenda is flagged Diversos; any other value
                    // except Ambos keeps those not flagged.
                    if (TipoSelecionado != TipoPrendaFiltro.Ambos)
                        query = query.Where(e => e.ContaReceber.FestaLeilao.Prenda.Diversos == (TipoSelecionado == TipoPrendaFiltro.Diversos));

                    return query;
                });

            // Goes through the clamping setter, so a result of 0 becomes 1.
            TotalPaginas = total;

            // segurança: se página inválida, corrige
            if (PaginaAtual > TotalPaginas && total > 0)
            {
                // E.g. on page 4 when the result now has 3 pages: page 3 is set and loaded by the
                // nested call, and the return stops this call from showing the page-4 result.
                PaginaAtual = TotalPaginas;
                await CarregarPaginaAsync();
                return;
            }

            // A new collection is assigned so the bound list is swapped as a whole.
            RecebimentosFiltrados = new ObservableCollection<ContaReceberHistorico>(historicoPagamentos);
        }
        catch (Exception e)
        {
            // Errors are only logged; RecebimentosFiltrados keeps what it showed before.
            Serilog.Log.Error(e, $"CarregarRecebimentosAsyncCommand: {nameof(ContasPagasViewModel)}");
        }
        finally
        {
            // Also runs after the nested reload above, which has already cleared the flag.
            EstaCarregando = false;
            OnPropertyChanged(nameof(EstaCarregando));
        }
    }

    async Task EstornarPagamento(ContaReceberHistorico? recebimento)
    {
        try
        {
            // A null entry, from a null or wrong-typed command parameter, does nothing.
            if (recebimento is null)
            {
                return;
            }

            // Missing-user and permission errors are thrown as InvalidOperationException so the
            // first catch shows them in a box instead of logging them.
            var usuario = Program.Usuario ?? throw new InvalidOperationException("Usuário não autenticado.");
            // Admins may reverse any entry; other users only entries they created.
            if (!usuario.IsAdmin && (usuario.Id != recebimento.CreatedBy))
            {
                throw new InvalidOperationException("Você não tem permissão para estornar essa conta");
            }

            // The value is formatted with N2 under the current culture, e.g. 1234.5 becomes
            // 1.234,50 under pt-BR.
            var confirmar = MessageBox.Show($"Tem certeza que deseja estornar a conta de {recebimento.ContaReceber.Pessoa.Nome} no valor de R${recebimento.ContaReceber.Valor:N2}?",
                "Confirmar estorno",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            // The box offers only Yes and No, so anything other than No goes ahead.
            if (confirmar == MessageBoxResult.No)
            {
                return;
            }

            EstaCarregando = true;
            OnPropertyChanged(nameof(EstaCarregando));

            var contaReceber = recebimento.ContaReceber;
            // The history entry is removed first; the receivable is written back only if it still
            // has a payment date, which is cleared.
            await _historicoRepository.RemoverAsync(recebimento.Id);

            if (contaReceber.DataPgto is not null)
            {
                contaReceber.DataPgto = null;
                await _contaReceberRepository.AtualizarAsync(contaReceber);
            }

            // Reloads the current page with the same filters; if the removal empties the last
            // page, CarregarPaginaAsync steps back a page.
            await CarregarPaginaAsync();
        }
        catch (InvalidOperationException e)
        {
            // Any InvalidOperationException lands here, including ones raised by the repository
            // calls, and is shown instead of logged.
            MessageBox.Show(e.Message, "Atenção", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        catch (Exception e)
        {
            // Other failures are only logged, with no message to the user.
            Serilog.Log.Error(e, $"{nameof(EstornarPagamentoCommand)}: {nameof(ContasPagasViewModel)}");
        }
        finally
        {
            EstaCarregando = false;
            OnPropertyChanged(nameof(EstaCarregando));
        }
    }
}
