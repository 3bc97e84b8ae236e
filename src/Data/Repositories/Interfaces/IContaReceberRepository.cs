/*
 * Contract for ContaReceber data: by id, paged with an optional query filter, and pending accounts
 * listed with their balance, summarised or offered as options, narrowed by ContaReceberFiltro or
 * by creator.
 */
using PrinoZo.Models;

namespace PrinoZo.Data.Repositories.Interfaces;

public interface IContaReceberRepository
{
    Task<(IEnumerable<ContaReceber> Items, int Total)> ListarTodosAsync(int pagina = 1, int tamanhoPagina = 50, Func<IQueryable<ContaReceber>, IQueryable<ContaReceber>>? filtro = null);

    Task<ContaReceber?> BuscarPorIdAsync(Guid id);

    /// <summary>
    /// Paging is explicit here, with no default page number or page size.
    /// </summary>
    Task<IReadOnlyList<ContaReceberComSaldo>> ListarPendentesComSaldoAsync(ContaReceberFiltro filtro, int pagina, int tamanhoPagina, CancellationToken cancellationToken = default);

    Task<ContaReceberResumo> ObterResumoPendentesAsync(ContaReceberFiltro filtro, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<ContaReceberOpcao>> ListarOpcoesPendentesAsync(Guid? criadoPor, CancellationToken cancellationToken = default);

    Task AdicionarAsync(ContaReceber entidade);

    Task AtualizarAsync(ContaReceber entidade);

    Task RemoverAsync(Guid id);
}
