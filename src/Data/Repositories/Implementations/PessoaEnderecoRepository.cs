/*
 * Manages PessoaEndereco records through Entity Framework Core, each method working in its own
 * short-lived context from the injected factory. Paged listing excludes rows with DeletedAt set,
 * applies the caller's filter and counts the result, then fetches one untracked page ordered by
 * CreatedAt. Lookup by id loads the related Pessoa. Writes stamp CreatedAt, CreatedBy or UpdatedAt
 * by reflection, and removal is a soft delete through DeletedAt.
 */
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PrinoZo.Data.Repositories.Implementations
{
    public class PessoaEnderecoRepository : RepositoryDbContextFactory, IPessoaEnderecoRepository
    {
        public PessoaEnderecoRepository(IDbContextFactory<AppDbContext> dbContextFactory) : base(dbContextFactory)
        {
        }

        public async Task<(IEnumerable<PessoaEndereco> Items, int TotalPaginas)> ListarTodosAsync(
            int pagina = 1,
            int tamanhoPagina = 50,
            Func<IQueryable<PessoaEndereco>, IQueryable<PessoaEndereco>>? filtro = null)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();

            // The caller's filter is applied on top of this query, so it starts from addresses
            // that are not soft-deleted.
            IQueryable<PessoaEndereco> query = context.Set<PessoaEndereco>().Where(e => e.DeletedAt == null);

            if (filtro != null)
                query = filtro(query);

            var totalRegistros = await query.CountAsync();
            // The page count is taken before Skip and Take, so it reflects all matching rows: 49
            // rows at size 50 give 1 page.
            var totalPaginas = (int)Math.Ceiling(totalRegistros / (double)tamanhoPagina);

            var skip = (pagina - 1) * tamanhoPagina;
            if (skip < 0) skip = 0;

            var items = await query
                .OrderBy(e => e.CreatedAt)
                .Skip(skip)
                .Take(tamanhoPagina)
                .AsNoTracking()
                .ToListAsync();

            return (items, totalPaginas);
        }

        public async Task<PessoaEndereco?> BuscarPorIdAsync(Guid id)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();

            // AsNoTracking returns a detached entity with its Pessoa, so any edits to it must be
            // saved through AtualizarAsync.
            return await context.Set<PessoaEndereco>()
                .Include(e => e.Pessoa)
                .AsNoTracking()
                .FirstOrDefaultAsync(e => e.Id == id);
        }

        public async Task AdicionarAsync(PessoaEndereco entidade)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();

            // Atribuições automáticas de auditoria
            entidade.GetType().GetProperty("CreatedAt")?.SetValue(entidade, DateTime.Now);
            // Both audit values are set before the entry is marked Added, so the INSERT carries
            // them.
            entidade.GetType().GetProperty("CreatedBy")?.SetValue(entidade, Program.Usuario?.Id ?? Guid.Empty);

            context.Entry(entidade).State = EntityState.Added;
            await context.SaveChangesAsync();
        }

        public async Task AtualizarAsync(PessoaEndereco entidade)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();

            entidade.GetType().GetProperty("UpdatedAt")?.SetValue(entidade, DateTime.Now);
            
            // Setting the state on this entry marks only the address as Modified, not its Pessoa,
            // and writes every column from the passed object.
            context.Entry(entidade).State = EntityState.Modified;
            await context.SaveChangesAsync();
        }

        // 🔹 Exclusão lógica (soft delete)
        public async Task RemoverAsync(Guid id)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();

            var entidade = await context.Set<PessoaEndereco>().FindAsync(id);
            if (entidade != null)
            {
                // FindAsync tracks the found row, so setting DeletedAt by reflection is detected
                // and saved as an UPDATE.
                entidade.GetType().GetProperty("DeletedAt")?.SetValue(entidade, DateTime.Now);
                await context.SaveChangesAsync();
            }
        }
    }
}
