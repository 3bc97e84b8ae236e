/*
 * Contract for FestaLeilao data on two levels: the report side filters by LeilaoRealizadoFiltro
 * and returns pages, full report lists, totals, counts and options, each cancellable; the entity
 * side offers lookup, paged listing, writes, a per-festa count, a delivery listing and a day
 * summary.
 */
using PrinoZo.Models;

namespace PrinoZo.Data.Repositories.Interfaces;

public interface IFestaLeilaoRepository
{
    /// <summary>
    /// calcularResumo defaults to true; pagina and tamanhoPagina have no defaults here.
    /// </summary>
    Task<LeiloesRealizadosPagina> ListarRealizadosAsync(LeilaoRealizadoFiltro filtro, int pagina, int tamanhoPagina, bool calcularResumo = true, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<LeilaoRealizadoItem>> ListarRealizadosParaRelatorioAsync(LeilaoRealizadoFiltro filtro, CancellationToken cancellationToken = default);

    Task<LeiloesRealizadosResumo> ObterResumoRealizadosAsync(LeilaoRealizadoFiltro filtro, CancellationToken cancellationToken = default);

    Task<int> ContarRealizadosAsync(LeilaoRealizadoFiltro filtro, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<LeilaoRealizadoOpcao>> ListarOpcoesRealizadosAsync(LeilaoRealizadoFiltro filtro, CancellationToken cancellationToken = default);

    Task<FestaLeilao?> BuscarCompletoParaReimpressaoAsync(Guid id, CancellationToken cancellationToken = default);

    Task<(IEnumerable<FestaLeilao> Itens, int TotalPaginas)> ListarTodosAsync(int pagina = 1, int tamanhoPagina = 50, Func<IQueryable<FestaLeilao>, IQueryable<FestaLeilao>>? filtro = null);

    Task<FestaLeilao?> BuscarPorIdAsync(Guid id);

    Task AdicionarAsync(FestaLeilao entidade);

    Task AtualizarAsync(FestaLeilao entidade);

    Task RemoverAsync(Guid id);

    Task<int> CountAsync(Guid festaId, Func<IQueryable<FestaLeilao>, IQueryable<FestaLeilao>>? filtro = null);

    /// <summary>
    /// This listing defaults to 250 rows per page, where the other listings default to 50.
    /// </summary>
    Task<(IEnumerable<FestaLeilao> Itens, int TotalPaginas)> ListarParaEntregaGadoAsync(Guid festaId, Guid? criadoPor, int pagina = 1, int tamanhoPagina = 250);

    /// <summary>
    /// Returns four numbers in one tuple for the festa between dataInicio and dataFim.
    /// </summary>
    Task<(int TotalRegistros, decimal TotalValores, int TotalPagamentos, decimal ValorPagamentos)> ObterResumoDiaAsync(Guid festaId, DateTime dataInicio, DateTime dataFim);
}
