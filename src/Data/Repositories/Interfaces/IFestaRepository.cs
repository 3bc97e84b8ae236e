/*
 * Contract for Festa rows: paged listing with an optional query filter, a nullable lookup by id,
 * and add, update and remove.
 */
using PrinoZo.Models;

namespace PrinoZo.Data.Repositories.Interfaces;

public interface IFestaRepository
{
    Task<(IEnumerable<Festa> Items, int TotalPaginas)> ListarTodosAsync(int pagina = 1, int tamanhoPagina = 50, Func<IQueryable<Festa>, IQueryable<Festa>>? filtro = null);

    Task<Festa?> BuscarPorIdAsync(Guid id);

    Task AdicionarAsync(Festa entidade);

    Task AtualizarAsync(Festa entidade);

    Task RemoverAsync(Guid id);
}
