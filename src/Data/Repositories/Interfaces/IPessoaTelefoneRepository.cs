/*
 * Contract for PessoaTelefone rows: paged listing defaulting to page 1 with 50 rows and an
 * optional query filter, lookup by id, and writes.
 */
using PrinoZo.Models;

namespace PrinoZo.Data.Repositories.Interfaces;

public interface IPessoaTelefoneRepository
{
    Task<(IEnumerable<PessoaTelefone> Items, int TotalCount)> ListarTodosAsync(int pagina = 1, int tamanhoPagina = 50, Func<IQueryable<PessoaTelefone>, IQueryable<PessoaTelefone>>? filtro = null);

    Task<PessoaTelefone> BuscarPorIdAsync(Guid id);

    Task AdicionarAsync(PessoaTelefone entidade);

    Task AtualizarAsync(PessoaTelefone entidade);

    Task RemoverAsync(Guid id);
}
