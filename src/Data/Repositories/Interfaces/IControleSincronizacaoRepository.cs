/*
 * Contract for per-terminal sync records: the usual add, update, lookup, paged listing and
 * removal, plus calls keyed by terminal id that return a record or register its upload and
 * download times.
 */
using PrinoZo.Models;

namespace PrinoZo.Data.Repositories.Interfaces;

public interface IControleSincronizacaoRepository
{
    Task AdicionarAsync(ControleSincronizacao entidade);

    Task AtualizarAsync(ControleSincronizacao entidade);

    Task<ControleSincronizacao> BuscarPorIdAsync(Guid id);

    Task<(IEnumerable<ControleSincronizacao>, int)> ListarTodosAsync(int pagina = 1, int tamanhoPagina = 50, Func<IQueryable<ControleSincronizacao>, IQueryable<ControleSincronizacao>> filtro = null);

    Task RemoverAsync(Guid id);

    Task<ControleSincronizacao> UltimaSincronizacao(Guid terminalId);

    Task RegistrarSincronizacaoAsync(Guid terminalId, DateTime ultimaDataUpload, DateTime ultimaDataDownload);
}
