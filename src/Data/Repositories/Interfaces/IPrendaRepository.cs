/*
 * Contract for Prenda rows: paged listing with an optional query filter, lookup by id, and add,
 * update and remove.
 */
using PrinoZo.Models;

namespace PrinoZo.Data.Repositories.Interfaces;

public interface IPrendaRepository
{
    Task<(IEnumerable<Prenda> Items, int TotalCount)> ListarTodosAsync(int pagina = 1, int tamanhoPagina = 50, Func<IQueryable<Prenda>, IQueryable<Prenda>>? filtro = null);

    Task<Prenda> BuscarPorIdAsync(Guid id);

    Task AdicionarAsync(Prenda entidade);

    Task AtualizarAsync(Prenda entidade);

    Task RemoverAsync(Guid id);
}
