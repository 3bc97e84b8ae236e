/*
 * Contract for FestaCaixa rows: paged listing with an optional query filter, lookup by id, and
 * add, update and remove.
 */
using PrinoZo.Models;

namespace PrinoZo.Data.Repositories.Interfaces;

public interface IFestaCaixaRepository
{
    Task<(IEnumerable<FestaCaixa>, int)> ListarTodosAsync(int pagina = 1, int tamanhoPagina = 50, Func<IQueryable<FestaCaixa>, IQueryable<FestaCaixa>> filtro = null);

    Task AdicionarAsync(FestaCaixa entidade);

    Task AtualizarAsync(FestaCaixa entidade);

    Task<FestaCaixa> BuscarPorIdAsync(Guid id);

    Task RemoverAsync(Guid id);
}
