/*
 * Contract for LogAlteracoes rows: add, update, a nullable lookup by id, paged listing with an
 * optional query filter, and remove.
 */
using PrinoZo.Models;

namespace PrinoZo.Data.Repositories.Interfaces;

public interface ILogAlteracoesRepository
{
    Task AdicionarAsync(LogAlteracoes entidade);

    Task AtualizarAsync(LogAlteracoes entidade);

    Task<LogAlteracoes?> BuscarPorIdAsync(Guid id);

    Task<(IEnumerable<LogAlteracoes> Items, int TotalPaginas)> ListarTodosAsync(int pagina = 1, int tamanhoPagina = 50, Func<IQueryable<LogAlteracoes>, IQueryable<LogAlteracoes>>? filtro = null);

    Task RemoverAsync(Guid id);
}
