/*
 * Reads and writes FestaPrendaSeparada rows through Entity Framework Core. Each method opens its
 * own context from the injected factory and disposes it at the end. Listing pages through rows
 * whose DeletedAt is null, with Prenda loaded, while lookup by id loads both Festa and Prenda.
 * Writes stamp audit properties by reflection, and removal only sets DeletedAt. A separate query
 * counts a festa's live rows that are neither Leiloada nor Diversos.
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
    public class FestaPrendaSeparadaRepository : RepositoryDbContextFactory, IFestaPrendaSeparadaRepository
    {
        public FestaPrendaSeparadaRepository(IDbContextFactory<AppDbContext> dbContextFactory) : base(dbContextFactory)
        {
        }

        public async Task<(IEnumerable<FestaPrendaSeparada> Items, int TotalPaginas)> ListarTodosAsync(
            int pagina = 1,
            int tamanhoPagina = 50,
            Func<IQueryable<FestaPrendaSeparada>, IQueryable<FestaPrendaSeparada>>? filtro = null)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();

            IQueryable<FestaPrendaSeparada> query = context.Set<FestaPrendaSeparada>().Include(e => e.Prenda).Where(e => e.DeletedAt == null);

            if (filtro != null)
                query = filtro(query);

            // The count is taken after the filter and before paging, so TotalPaginas matches the
            // filtered set: 101 rows with tamanhoPagina 50 give ceil(2.02) = 3 pages.
            var totalRegistros = await query.CountAsync();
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

        /// <summary>
        /// This does not check DeletedAt, so a soft-deleted row is still returned by its id.
        /// </summary>
        public async Task<FestaPrendaSeparada?> BuscarPorIdAsync(Guid id)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();

            return await context.Set<FestaPrendaSeparada>()
                .Include(e => e.Festa)
                .Include(e => e.Prenda)
                .AsNoTracking()
                .FirstOrDefaultAsync(e => e.Id == id);
        }

        public async Task AdicionarAsync(FestaPrendaSeparada entidade)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();

            // Atribuições automáticas de auditoria
            entidade.GetType().GetProperty("CreatedAt")?.SetValue(entidade, DateTime.Now);
            // GetProperty returns null when the type lacks the property, so the ?. skips the
            // write; CreatedBy falls back to Guid.Empty when Program.Usuario is null.
            entidade.GetType().GetProperty("CreatedBy")?.SetValue(entidade, Program.Usuario?.Id ?? Guid.Empty);

            context.Entry(entidade).State = EntityState.Added;
            await context.SaveChangesAsync();
        }

        public async Task AtualizarAsync(FestaPrendaSeparada entidade)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();

            entidade.GetType().GetProperty("UpdatedAt")?.SetValue(entidade, DateTime.Now);
            
            context.Entry(entidade).State = EntityState.Modified;
            await context.SaveChangesAsync();
        }

        // 🔹 Exclusão lógica (soft delete)
        public async Task RemoverAsync(Guid id)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();

            // FindAsync returns a tracked entity, so the DeletedAt value set by reflection is
            // picked up by SaveChangesAsync; an id with no row does nothing.
            var entidade = await context.Set<FestaPrendaSeparada>().FindAsync(id);
            if (entidade != null)
            {
                entidade.GetType().GetProperty("DeletedAt")?.SetValue(entidade, DateTime.Now);
                await context.SaveChangesAsync();
            }
        }

        public async Task<int> ObterQuantidadeGadoPendenteAsync(Guid festaId)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            return await context.Set<FestaPrendaSeparada>()
                .AsNoTracking()
                .Where(e => e.DeletedAt == null)
                .Where(e => e.FestaId == festaId && !e.Leiloada && !e.Diversos)
                .CountAsync();
        }
    }
}
