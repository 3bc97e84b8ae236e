/*
 * Handles PessoaTelefone rows, each of which belongs to a Pessoa. Every method creates a context
 * from the factory and disposes it in finally, so entities returned from reads are detached. Adds
 * stamp CreatedAt and CreatedBy, updates stamp UpdatedAt, and removal only sets DeletedAt, which
 * the listing then excludes.
 */
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace PrinoZo.Data.Repositories.Implementations;

public class PessoaTelefoneRepository : RepositoryDbContextFactory, IPessoaTelefoneRepository
{
    public PessoaTelefoneRepository(IDbContextFactory<AppDbContext> dbContextFactory) : base(dbContextFactory)
    {
    }

    public async Task<(IEnumerable<PessoaTelefone> Items, int TotalCount)> ListarTodosAsync(
      int pagina = 1,
      int tamanhoPagina = 50,
      Func<IQueryable<PessoaTelefone>, IQueryable<PessoaTelefone>>? filtro = null)
    {
        var context = await DbContextFactory.CreateDbContextAsync();
        try
        {
            // The DeletedAt filter comes first, so a caller's filter can narrow the result but
            // cannot include removed phones.
            var query = context.Set<PessoaTelefone>().AsNoTracking().Where(e => e.DeletedAt == null);
            if (filtro != null)
                query = filtro(query);

            // TotalCount covers all filtered matches, not just the page. For pagina 1 and
            // tamanhoPagina 50, Skip is 0.
            var totalCount = await query.CountAsync();
            // Ordering by Telefone is applied after the caller's filter and becomes the primary
            // sort for Skip and Take.
            var items = await query
                .OrderBy(e => e.Telefone)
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

    public async Task<PessoaTelefone> BuscarPorIdAsync(Guid id)
    {
        var context = await DbContextFactory.CreateDbContextAsync();
        try
        {
            // The owning Pessoa is loaded with the phone. No DeletedAt check applies here, and a
            // missing id yields null.
            return await context.Set<PessoaTelefone>()
                .Include(e => e.Pessoa)
                .AsNoTracking()
                .FirstOrDefaultAsync(e => e.Id == id);
        }
        finally
        {
            await context.DisposeAsync();
        }
    }

    public async Task AdicionarAsync(PessoaTelefone entidade)
    {
        var context = await DbContextFactory.CreateDbContextAsync();
        try
        {
            // The properties are looked up by name at runtime, and a missing property is skipped
            // silently.
            entidade.GetType().GetProperty("CreatedAt")?.SetValue(entidade, DateTime.Now);
            entidade.GetType().GetProperty("CreatedBy")?.SetValue(entidade, Program.Usuario?.Id ?? Guid.Empty);
            // The detached entity is attached to this new context as Added, so SaveChangesAsync
            // inserts it.
            context.Entry(entidade).State = EntityState.Added;
            await context.SaveChangesAsync();
        }
        finally
        {
            await context.DisposeAsync();
        }
    }

    public async Task AtualizarAsync(PessoaTelefone entidade)
    {
        var context = await DbContextFactory.CreateDbContextAsync();
        try
        {
            entidade.GetType().GetProperty("UpdatedAt")?.SetValue(entidade, DateTime.Now);
            // Every column is marked changed, so the whole row is overwritten with the values in
            // entidade.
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
            // FindAsync returns a tracked entity, so setting DeletedAt through reflection is still
            // saved. A null result means nothing is written.
            var entity = await context.Set<PessoaTelefone>().FindAsync(id);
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
