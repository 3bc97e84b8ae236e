/*
 * Contract for PessoaEndereco rows: paged listing with an optional query filter, a lookup by id
 * declared nullable so a missing id needs a check, and writes.
 */
using PrinoZo.Models;

namespace PrinoZo.Data.Repositories.Interfaces;

public interface IPessoaEnderecoRepository
{
    Task<(IEnumerable<PessoaEndereco> Items, int TotalPaginas)> ListarTodosAsync(int pagina = 1, int tamanhoPagina = 50, Func<IQueryable<PessoaEndereco>, IQueryable<PessoaEndereco>>? filtro = null);

    Task<PessoaEndereco?> BuscarPorIdAsync(Guid id);

    Task AdicionarAsync(PessoaEndereco entidade);

    Task AtualizarAsync(PessoaEndereco entidade);

    Task RemoverAsync(Guid id);
}
