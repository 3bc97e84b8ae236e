/*
 * Stores and reads LogAlteracoes entries, using a new context from the factory on each call.
 * Unlike the other repositories, it stamps no audit fields, applies no DeletedAt filter and
 * removes rows physically. Listing applies the optional filter, counts the result for the page
 * total, then returns one untracked page.
 */
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;

namespace PrinoZo.Data.Repositories.Implementations
{
    public class LogAlteracoesRepository : RepositoryDbContextFactory, ILogAlteracoesRepository
    {
        public LogAlteracoesRepository(IDbContextFactory<AppDbContext> dbContextFactory) : base(dbContextFactory)
        {
        }

        public async Task AdicionarAsync(LogAlteracoes entidade)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            // The entry is saved exactly as the caller built it; nothing here sets its date or
            // author.
            context.Entry(entidade).State = EntityState.Added;
            await context.SaveChangesAsync();
        }

        public async Task AtualizarAsync(LogAlteracoes entidade)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            context.Entry(entidade).State = EntityState.Modified;
            await context.SaveChangesAsync();
        }

        public async Task<LogAlteracoes?> BuscarPorIdAsync(Guid id)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            return await context.Set<LogAlteracoes>().AsNoTracking()
                .FirstOrDefaultAsync(e => e.Id == id);
        }

        public async Task<(IEnumerable<LogAlteracoes> Items, int TotalPaginas)> ListarTodosAsync(int pagina = 1, int tamanhoPagina = 50, Func<IQueryable<LogAlteracoes>, IQueryable<LogAlteracoes>>? filtro = null)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            // Every stored log is a candidate, since this type has no soft-delete filter.
            IQueryable<LogAlteracoes> query = context.Set<LogAlteracoes>().AsQueryable();

            if (filtro != null)
            {
                query = filtro(query);
            }

            var totalRegistros = await query.CountAsync();
            // With 120 logs and size 50, the total is ceil(2.4) = 3 pages, the last holding 20.
            var totalPaginas = (int)Math.Ceiling(totalRegistros / (double)tamanhoPagina);

            var skip = (pagina - 1) * tamanhoPagina;
            // A pagina below 1 would make skip negative, so it is clamped to 0.
            if (skip < 0)
            {
                skip = 0;
            }

            // Logs are paged in order of DataAlteracao rather than CreatedAt; the Id breaks ties
            // (one save's logs share a timestamp), so consecutive pages neither repeat nor skip.
            var items = await query.OrderBy(e => e.DataAlteracao).ThenBy(e => e.Id)
                .Skip(skip)
                .Take(tamanhoPagina)
                .AsNoTracking()
                .ToListAsync();
            return (items, totalPaginas);

            
        }

        public async Task RemoverAsync(Guid id)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            var entidade = await context.Set<LogAlteracoes>().FindAsync(id);
            if (entidade != null)
            {
                // Remove deletes the row when SaveChangesAsync runs; an id not found leaves the
                // table untouched.
                context.Set<LogAlteracoes>().Remove(entidade);
                await context.SaveChangesAsync();
            }
        }
    }
}
