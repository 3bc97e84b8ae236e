/*
 * Contract for EntregaGado data: paged listing with an optional filter, lookup by its own id or by
 * a FestaLeilao id, single writes, and a batch save that takes new and changed rows as separate
 * sets.
 */
using PrinoZo.Models;

namespace PrinoZo.Data.Repositories.Interfaces;

public interface IEntregaGadoRepository
{
    Task<(IEnumerable<EntregaGado>, int)> ListarTodosAsync(int pagina = 1, int tamanhoPagina = 50, Func<IQueryable<EntregaGado>, IQueryable<EntregaGado>> filtro = null);

    Task<EntregaGado> BuscarPorIdAsync(Guid id);

    Task<EntregaGado> BuscarPorFestaLeilaoId(Guid id);

    Task SalvarLoteAsync(IEnumerable<EntregaGado> novas, IEnumerable<EntregaGado> atualizadas);

    Task AdicionarAsync(EntregaGado entidade);

    Task AtualizarAsync(EntregaGado entidade);

    Task RemoverAsync(Guid id);
}
