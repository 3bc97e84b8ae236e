/*
 * Contract for FestaPrendaSeparada rows: paged listing with an optional query filter, lookup by
 * id, single writes, and a per-festa count exposed by ObterQuantidadeGadoPendenteAsync.
 */
using PrinoZo.Models;

namespace PrinoZo.Data.Repositories.Interfaces;

public interface IFestaPrendaSeparadaRepository
{
    Task<(IEnumerable<FestaPrendaSeparada> Items, int TotalPaginas)> ListarTodosAsync(int pagina = 1, int tamanhoPagina = 50, Func<IQueryable<FestaPrendaSeparada>, IQueryable<FestaPrendaSeparada>>? filtro = null);

    Task<FestaPrendaSeparada?> BuscarPorIdAsync(Guid id);

    Task AdicionarAsync(FestaPrendaSeparada entidade);

    Task AtualizarAsync(FestaPrendaSeparada entidade);

    Task RemoverAsync(Guid id);

    Task<int> ObterQuantidadeGadoPendenteAsync(Guid festaId);
}
