/*
 * Reads and writes FestaCaixa records, each call on its own context from the injected factory.
 * Creates and updates stamp audit fields by reflection before saving, and removal sets DeletedAt
 * instead of deleting the row. Listing pages through the untracked set after an optional caller
 * filter, while BuscarPorIdAsync also loads the linked Festa.
 */
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoZo.Data.Repositories.Implementations
{
    public class FestaCaixaRepository : RepositoryDbContextFactory, IFestaCaixaRepository
    {
        public FestaCaixaRepository(IDbContextFactory<AppDbContext> dbContextFactory) : base(dbContextFactory) { }

        public async Task<(IEnumerable<FestaCaixa>, int)> ListarTodosAsync(int pagina = 1, int tamanhoPagina = 50, Func<IQueryable<FestaCaixa>, IQueryable<FestaCaixa>> filtro = null)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            // No related data is included here, so listed rows carry no Festa; only
            // BuscarPorIdAsync loads it.
            IQueryable<FestaCaixa> query = context.Set<FestaCaixa>().AsNoTracking();

            if (filtro != null)
                query = filtro(query);

            int total = await query.CountAsync();
            int totalPaginas = (int)Math.Ceiling((double)total / tamanhoPagina);
            int skip = (pagina - 1) * tamanhoPagina;
            if (skip < 0) skip = 0;

            // No default order is added, so page contents follow whatever order the filter sets,
            // or the database's own order when there is none.
            List<FestaCaixa> itens = await query.Skip(skip).Take(tamanhoPagina).ToListAsync();

            return (itens, totalPaginas);
        }

        public async Task AdicionarAsync(FestaCaixa entidade)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            entidade.GetType().GetProperty("CreatedAt")?.SetValue(entidade, DateTime.Now);
            // CreatedBy falls back to Guid.Empty when Program.Usuario is null.
            entidade.GetType().GetProperty("CreatedBy")?.SetValue(entidade, Program.Usuario?.Id ?? Guid.Empty);
            context.Entry(entidade).State = Microsoft.EntityFrameworkCore.EntityState.Added;
            await context.SaveChangesAsync();
        }

        public async Task AtualizarAsync(FestaCaixa entidade)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            // Only UpdatedAt is stamped; because the whole entity is Modified, CreatedAt and
            // CreatedBy are written back from the passed object as they stand.
            entidade.GetType().GetProperty("UpdatedAt")?.SetValue(entidade, DateTime.Now);
            context.Entry(entidade).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
            await context.SaveChangesAsync();
        }

        public async Task<FestaCaixa> BuscarPorIdAsync(Guid id)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            return await context.Set<FestaCaixa>()
                .Include(e => e.Festa)
                .AsNoTracking()
                .FirstOrDefaultAsync(e => e.Id == id);
        }

        public async Task RemoverAsync(Guid id)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            var entidade = await context.Set<FestaCaixa>().FindAsync(id);
            if (entidade != null)
            {
                // The tracked row gets DeletedAt set and is saved as an update; an Id with no row
                // does nothing.
                entidade.GetType().GetProperty("DeletedAt")?.SetValue(entidade, DateTime.Now);
                await context.SaveChangesAsync();
            }
        }
    }
}
