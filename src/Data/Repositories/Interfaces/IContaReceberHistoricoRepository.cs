/*
 * Contract for reading and writing ContaReceberHistorico rows: by id, paged with an optional query
 * filter, summarised per FestaCaixa, and offered as person and festa filter options.
 */
using PrinoZo.Models;

namespace PrinoZo.Data.Repositories.Interfaces;

public interface IContaReceberHistoricoRepository
{
    Task<ContaReceberHistorico?> BuscarPorIdAsync(Guid id);

    /// <summary>
    /// The filter callback receives the query and returns a narrowed one; it defaults to null.
    /// </summary>
    Task<(IEnumerable<ContaReceberHistorico> Itens, int TotalPaginas)> ListarTodosAsync(int pagina = 1, int tamanhoPagina = 50, Func<IQueryable<ContaReceberHistorico>, IQueryable<ContaReceberHistorico>>? filtro = null);

    Task<IReadOnlyList<ResumoPagamentoCaixa>> ObterResumoPorCaixaAsync(Guid festaCaixaId);

    Task<IReadOnlyList<OpcaoFiltro>> ListarPessoasComPagamentosAsync(Guid? criadoPor);

    Task<IReadOnlyList<OpcaoFiltro>> ListarFestasComPagamentosAsync(Guid? criadoPor);

    Task AdicionarAsync(ContaReceberHistorico entidade);

    Task AtualizarAsync(ContaReceberHistorico entidade);

    Task RemoverAsync(Guid id);
}
