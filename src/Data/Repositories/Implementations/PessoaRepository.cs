/*
 * Reads and writes Pessoa rows. Each call opens its own context from the factory and disposes it
 * in finally, so no tracked state carries over between calls, and reads return untracked entities.
 * Deletion is logical: RemoverAsync stamps DeletedAt, and the listing hides stamped rows. Audit
 * columns are filled by reflection just before saving.
 */
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace PrinoZo.Data.Repositories.Implementations;

public class PessoaRepository : RepositoryDbContextFactory, IPessoaRepository
{
    public PessoaRepository(IDbContextFactory<AppDbContext> dbContextFactory) : base(dbContextFactory)
    {
    }

    public async Task<(IEnumerable<Pessoa> Items, int TotalCount)> ListarTodosAsync(
      int pagina = 1,
      int tamanhoPagina = 50,
      Func<IQueryable<Pessoa>, IQueryable<Pessoa>>? filtro = null)
    {
        var context = await DbContextFactory.CreateDbContextAsync();
        try
        {
            // Soft-deleted rows are filtered out before the caller's filter runs, and the filter
            // only receives this already-restricted query.
            var query = context.Set<Pessoa>().AsNoTracking().Where(e => e.DeletedAt == null);
            if (filtro != null)
                query = filtro(query);

            // The count is taken after filtering but before paging. With 120 matches, pagina 3 and
            // tamanhoPagina 50, Skip is 100, Take returns 20 items, and TotalCount is 120.
            var totalCount = await query.CountAsync();
            var items = await query
                .OrderBy(e => e.Nome)
                .Skip((pagina - 1) * tamanhoPagina)
                .Take(tamanhoPagina)
                .ToListAsync();

            return (items, totalCount);
        }
        finally
        {
            await context.DisposeAsync();
        }
    }

    public async Task<Pessoa> BuscarPorIdAsync(Guid id)
    {
        var context = await DbContextFactory.CreateDbContextAsync();
        try
        {
            // This lookup has no DeletedAt check, so a soft-deleted Pessoa is still found by id.
            // FirstOrDefaultAsync yields null when no row matches.
            return await context.Set<Pessoa>()
                .AsNoTracking()
                .Include(e => e.Enderecos)
                .Include(e => e.Telefones)
                .FirstOrDefaultAsync(e => e.Id == id);
        }
        finally
        {
            await context.DisposeAsync();
        }
    }

    public async Task AdicionarAsync(Pessoa entidade)
    {
        var context = await DbContextFactory.CreateDbContextAsync();
        try
        {
            // GetProperty returns null when the type has no such property, and ?. then skips the
            // set. CreatedBy falls back to Guid.Empty when Program.Usuario is null.
            entidade.GetType().GetProperty("CreatedAt")?.SetValue(entidade, DateTime.Now);
            entidade.GetType().GetProperty("CreatedBy")?.SetValue(entidade, Program.Usuario?.Id ?? Guid.Empty);
            // Setting State on this entry marks only this entity as Added. Its navigations are not
            // marked.
            context.Entry(entidade).State = EntityState.Added;
            await context.SaveChangesAsync();
        }
        finally
        {
            await context.DisposeAsync();
        }
    }

    public async Task AtualizarAsync(Pessoa entidade)
    {
        var context = await DbContextFactory.CreateDbContextAsync();
        try
        {
            entidade.GetType().GetProperty("UpdatedAt")?.SetValue(entidade, DateTime.Now);
            // Modified writes every mapped column from the passed object, CreatedAt and CreatedBy
            // included, so they must still hold their stored values.
            context.Entry(entidade).State = EntityState.Modified;
            await context.SaveChangesAsync();
        }
        finally
        {
            await context.DisposeAsync();
        }
    }

    public async Task RemoverAsync(Guid id)
    {
        var context = await DbContextFactory.CreateDbContextAsync();
        try
        {
            // FindAsync tracks the entity, so SaveChangesAsync detects the DeletedAt change. An
            // unknown id does nothing.
            var entity = await context.Set<Pessoa>().FindAsync(id);
            if (entity != null)
            {
                entity.GetType().GetProperty("DeletedAt")?.SetValue(entity, DateTime.Now);
                await context.SaveChangesAsync();
            }
        }
        finally
        {
            await context.DisposeAsync();
        }
    }
}
