/*
 * Reads and writes EntregaGado records, each linked to a Festa, a Pessoa and a FestaLeilao. Read
 * paths go through IncluirNavegacoes, so lists and single lookups load the same related data as
 * untracked split queries. Every call opens a fresh context. AdicionarAsync and AtualizarAsync
 * stamp audit fields by reflection before saving, SalvarLoteAsync saves a batch of inserts and
 * updates together, and RemoverAsync marks a row deleted instead of removing it.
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
    public class EntregaGadoRepository : RepositoryDbContextFactory, IEntregaGadoRepository
    {
        public EntregaGadoRepository(IDbContextFactory<AppDbContext> dbContextFactory) : base(dbContextFactory) { }

        public async Task<(IEnumerable<EntregaGado>, int)> ListarTodosAsync(int pagina = 1, int tamanhoPagina = 50, Func<IQueryable<EntregaGado>, IQueryable<EntregaGado>> filtro = null)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            // Includes, no-tracking and split loading are applied before the filter runs, so a
            // filter only narrows or orders this already-shaped query.
            IQueryable<EntregaGado> query = IncluirNavegacoes(context.Set<EntregaGado>().AsNoTracking().AsSplitQuery());

            if (filtro != null)
                query = filtro(query);
            // A filter that orders keeps its order; else pages follow creation, then Id, so the
            // pages and the split sub-queries see the same rows.
            if (!EstaOrdenada(query))
                query = query.OrderBy(e => e.CreatedAt).ThenBy(e => e.Id);

            int total = await query.CountAsync();
            // Pages round up here too: 50 rows give 1 page and 51 give 2.
            int totalPaginas = (int)Math.Ceiling((double)total / tamanhoPagina);
            int skip = (pagina - 1) * tamanhoPagina;
            // A page number below 1 is read as the first page.
            if (skip < 0) skip = 0;

            List<EntregaGado> itens = await query.Skip(skip).Take(tamanhoPagina).ToListAsync();

            return (itens, totalPaginas);
        }

        public async Task<EntregaGado> BuscarPorIdAsync(Guid id)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            // Returns null when no delivery has this Id; otherwise it loads the full graph from
            // IncluirNavegacoes.
            return await IncluirNavegacoes(context.Set<EntregaGado>()).AsNoTracking().AsSplitQuery().FirstOrDefaultAsync(e => e.Id == id);
        }

        public async Task<EntregaGado> BuscarPorFestaLeilaoId(Guid id)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            // Matches on FestaLeilaoId with no ordering, so if several deliveries share it, the
            // one returned is left to the database; the result is null when none match.
            return await IncluirNavegacoes(context.Set<EntregaGado>()).AsNoTracking().AsSplitQuery().FirstOrDefaultAsync(e => e.FestaLeilaoId == id);
        }

        /// <summary>
        /// The FestaLeilao include appears twice so that both of its branches load: its Prenda
        /// followed by that Prenda's own Prenda, and separately its DoadoPara.
        /// </summary>
        private static IQueryable<EntregaGado> IncluirNavegacoes(IQueryable<EntregaGado> query)
        {
            return query
                .Include(e => e.Festa)
                .Include(e => e.Pessoa)
                    .ThenInclude(e => e.Telefones)
                .Include(e => e.FestaLeilao)
                    .ThenInclude(e => e.Prenda)
                    .ThenInclude(e => e.Prenda)
                .Include(e => e.FestaLeilao)
                    .ThenInclude(e => e.DoadoPara);
        }

        /// <summary>
        /// Both lists are applied to one context and saved in a single SaveChangesAsync call.
        /// Unlike AdicionarAsync and AtualizarAsync, no audit fields are stamped here, so they keep
        /// whatever the caller set.
        /// </summary>
        public async Task SalvarLoteAsync(IEnumerable<EntregaGado> novas, IEnumerable<EntregaGado> atualizadas)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();

            foreach (var entrega in novas)
            {
                context.Entry(entrega).State = Microsoft.EntityFrameworkCore.EntityState.Added;
            }

            foreach (var entrega in atualizadas)
            {
                // Modified writes every column of each updated entity from the object passed in.
                context.Entry(entrega).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
            }

            await context.SaveChangesAsync();
        }

        public async Task AdicionarAsync(EntregaGado entidade)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            // Reflection sets CreatedAt only if the type has such a property. CreatedBy gets the
            // logged-in user's Id, or Guid.Empty when Program.Usuario is null.
            entidade.GetType().GetProperty("CreatedAt")?.SetValue(entidade, DateTime.Now);
            entidade.GetType().GetProperty("CreatedBy")?.SetValue(entidade, Program.Usuario?.Id ?? Guid.Empty);
            context.Entry(entidade).State = Microsoft.EntityFrameworkCore.EntityState.Added;
            await context.SaveChangesAsync();
        }

        public async Task AtualizarAsync(EntregaGado entidade)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            entidade.GetType().GetProperty("UpdatedAt")?.SetValue(entidade, DateTime.Now);
            context.Entry(entidade).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
            await context.SaveChangesAsync();
        }

        public async Task RemoverAsync(Guid id)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            var entidade = await context.Set<EntregaGado>().FindAsync(id);
            if (entidade != null)
            {
                // This is a soft delete: FindAsync tracks the row, so setting DeletedAt is saved
                // as an update and the row stays in the table. An unknown Id does nothing.
                entidade.GetType().GetProperty("DeletedAt")?.SetValue(entidade, DateTime.Now);
                await context.SaveChangesAsync();
            }
        }
    }
}
