/*
 * Stores Prenda rows. Each method uses a short-lived context from the factory that is disposed in
 * finally. Listing pages through rows whose DeletedAt is null, ordered by CreatedAt. Writes stamp
 * audit timestamps by reflection, and RemoverAsync marks a row deleted instead of deleting it.
 */
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace PrinoZo.Data.Repositories.Implementations;

public class PrendaRepository : RepositoryDbContextFactory, IPrendaRepository
{
    public PrendaRepository(IDbContextFactory<AppDbContext> dbContextFactory) : base(dbContextFactory)
    {
    }

    public async Task<(IEnumerable<Prenda> Items, int TotalCount)> ListarTodosAsync(
      int pagina = 1,
      int tamanhoPagina = 50,
      Func<IQueryable<Prenda>, IQueryable<Prenda>>? filtro = null)
    {
        var context = await DbContextFactory.CreateDbContextAsync();
        try
        {
            // Rows with DeletedAt set are excluded before the optional caller filter is applied.
            var query = context.Set<Prenda>().AsNoTracking().Where(e => e.DeletedAt == null);
            if (filtro != null)
                query = filtro(query);

            // The count runs on the filtered query before Skip and Take, so TotalCount is the
            // total number of matches. Page 2 of size 50 skips 50 rows.
            var totalCount = await query.CountAsync();
            var items = await query
                .OrderBy(e => e.CreatedAt)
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

    public async Task<Prenda> BuscarPorIdAsync(Guid id)
    {
        var context = await DbContextFactory.CreateDbContextAsync();
        try
        {
            // Only the Prenda itself is loaded, with no related data. Soft-deleted rows are
            // included, and a missing id gives null.
            return await context.Set<Prenda>()
                .AsNoTracking()
                .FirstOrDefaultAsync(e => e.Id == id);
        }
        finally
        {
            await context.DisposeAsync();
        }
    }

    public async Task AdicionarAsync(Prenda entidade)
    {
        var context = await DbContextFactory.CreateDbContextAsync();
        try
        {
            entidade.GetType().GetProperty("CreatedAt")?.SetValue(entidade, DateTime.Now);
            // When no user is set in Program.Usuario, CreatedBy is stored as Guid.Empty.
            entidade.GetType().GetProperty("CreatedBy")?.SetValue(entidade, Program.Usuario?.Id ?? Guid.Empty);
            context.Entry(entidade).State = EntityState.Added;
            await context.SaveChangesAsync();
        }
        finally
        {
            await context.DisposeAsync();
        }
    }

    public async Task AtualizarAsync(Prenda entidade)
    {
        var context = await DbContextFactory.CreateDbContextAsync();
        try
        {
            entidade.GetType().GetProperty("UpdatedAt")?.SetValue(entidade, DateTime.Now);
            // Marking the entity Modified updates all of its columns, not only the changed ones.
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
            // The tracked result of FindAsync lets SaveChangesAsync persist the new DeletedAt. An
            // id that is not found leaves the database untouched.
            var entity = await context.Set<Prenda>().FindAsync(id);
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
