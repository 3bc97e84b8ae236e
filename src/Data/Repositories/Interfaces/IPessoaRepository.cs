/*
 * Contract for Pessoa rows: paged listing with an optional query filter, lookup by id, and add,
 * update and remove.
 */
using PrinoZo.Models;

namespace PrinoZo.Data.Repositories.Interfaces;

public interface IPessoaRepository
{
    Task<(IEnumerable<Pessoa> Items, int TotalCount)> ListarTodosAsync(int pagina = 1, int tamanhoPagina = 50, Func<IQueryable<Pessoa>, IQueryable<Pessoa>>? filtro = null);

    Task<Pessoa> BuscarPorIdAsync(Guid id);

    Task AdicionarAsync(Pessoa entidade);

    Task AtualizarAsync(Pessoa entidade);

    Task RemoverAsync(Guid id);
}
