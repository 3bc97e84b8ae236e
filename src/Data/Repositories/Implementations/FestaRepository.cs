/*
 * Persists Festa records through Entity Framework Core, creating and disposing a context from the
 * factory on each call. Listing skips rows with a DeletedAt value and returns one page ordered by
 * CreatedAt, together with the page count. Lookup by id returns an untracked row whether or not it
 * is soft-deleted. Add and update stamp audit fields by reflection, and removal sets DeletedAt
 * instead of deleting the row.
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
    public class FestaRepository : RepositoryDbContextFactory, IFestaRepository
    {
        public FestaRepository(IDbContextFactory<AppDbContext> dbContextFactory) : base(dbContextFactory)
        {
        }

        public async Task<(IEnumerable<Festa> Items, int TotalPaginas)> ListarTodosAsync(
            int pagina = 1,
            int tamanhoPagina = 50,
            Func<IQueryable<Festa>, IQueryable<Festa>>? filtro = null)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();

            IQueryable<Festa> query = context.Set<Festa>().Where(e => e.DeletedAt == null);

            // Aplica o filtro adicional, se houver
            if (filtro != null)
            {
                query = filtro(query);
            }

            // totalPaginas uses the filtered count: 0 rows give 0 pages, and 50 rows with size 50
            // give exactly 1.
            var totalRegistros = await query.CountAsync();
            var totalPaginas = (int)Math.Ceiling(totalRegistros / (double)tamanhoPagina);

            // Page 2 with size 50 skips 50 rows; page 0 would give -50, which is clamped so the
            // first page is returned.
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

        public async Task<Festa?> BuscarPorIdAsync(Guid id)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();  

            return await context.Set<Festa>()
                .AsNoTracking()
                .FirstOrDefaultAsync(e => e.Id == id);
        }

        public async Task AdicionarAsync(Festa entidade)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();

            // Atribuições automáticas de auditoria
            entidade.GetType().GetProperty("CreatedAt")?.SetValue(entidade, DateTime.Now);
            // These values are stamped before the entry is marked Added, so they are part of the
            // INSERT.
            entidade.GetType().GetProperty("CreatedBy")?.SetValue(entidade, Program.Usuario?.Id ?? Guid.Empty);

            context.Entry(entidade).State = EntityState.Added;
            await context.SaveChangesAsync();
        }

        public async Task AtualizarAsync(Festa entidade)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();

            entidade.GetType().GetProperty("UpdatedAt")?.SetValue(entidade, DateTime.Now);

            // Only UpdatedAt is stamped here; every other column, CreatedAt and CreatedBy
            // included, is saved as the caller supplies it.
            context.Entry(entidade).State = EntityState.Modified;
            await context.SaveChangesAsync();
        }

        // 🔹 Exclusão lógica (soft delete)
        public async Task RemoverAsync(Guid id)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();

            // An id with no row leaves the method without saving anything.
            var entidade = await context.Set<Festa>().FindAsync(id);
            if (entidade != null)
            {
                entidade.GetType().GetProperty("DeletedAt")?.SetValue(entidade, DateTime.Now);
                await context.SaveChangesAsync();
            }
        }

    }
}
