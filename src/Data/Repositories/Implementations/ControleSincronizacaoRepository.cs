/*
 * Stores and reads per-terminal synchronization records, each holding a terminal's last upload and
 * download times. Every method opens its own short-lived context from the injected factory and
 * disposes it on return, so no tracked state carries between calls and entities passed in are
 * attached afresh. UltimaSincronizacao and RegistrarSincronizacaoAsync both treat the terminal's
 * row with the newest upload as its current record. RegistrarSincronizacaoAsync updates that row
 * in place, or creates the first one when the terminal has none.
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
    public class ControleSincronizacaoRepository : RepositoryDbContextFactory, IControleSincronizacaoRepository
    {
        public ControleSincronizacaoRepository(IDbContextFactory<AppDbContext> dbContextFactory) : base(dbContextFactory) { }

        public async Task AdicionarAsync(ControleSincronizacao entidade)
        {
            // Marking the entry Added attaches only this entity, so SaveChangesAsync issues one
            // insert using the Id the caller set.
            await using var context = await DbContextFactory.CreateDbContextAsync();
            context.Entry(entidade).State = Microsoft.EntityFrameworkCore.EntityState.Added;
            await context.SaveChangesAsync();
        }

        public async Task AtualizarAsync(ControleSincronizacao entidade)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            // Modified marks every property as changed, so the update writes all columns from the
            // passed object, not just the ones the caller altered.
            context.Entry(entidade).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
            await context.SaveChangesAsync();
        }

        public async Task<ControleSincronizacao> BuscarPorIdAsync(Guid id)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            return await context.Set<ControleSincronizacao>()
                .AsNoTracking()
                .FirstOrDefaultAsync(e => e.Id == id);
        }

        public async Task<(IEnumerable<ControleSincronizacao>, int)> ListarTodosAsync(int pagina = 1, int tamanhoPagina = 50, Func<IQueryable<ControleSincronizacao>, IQueryable<ControleSincronizacao>> filtro = null)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            IQueryable<ControleSincronizacao> query = context.Set<ControleSincronizacao>().AsQueryable();

            if (filtro != null)
                query = filtro(query);

            int total = await query.CountAsync();
            // Page counts round up: 101 rows at 50 per page give ceiling(2.02) = 3 pages, and zero
            // rows give 0.
            int totalPaginas = (int)Math.Ceiling((double)total / tamanhoPagina);
            int skip = (pagina - 1) * tamanhoPagina;
            // A page of 0 or below would give a negative offset, so it falls back to the first
            // page.
            if (skip < 0) skip = 0;

            // A filter that orders keeps its order; else pages follow the newest upload, then Id,
            // so no row repeats or is skipped across pages.
            if (!EstaOrdenada(query))
                query = query.OrderByDescending(e => e.UltimaDataUpload).ThenBy(e => e.Id);
            // The rows come back untracked, so they can later be handed to AtualizarAsync on a new
            // context without conflict.
            List<ControleSincronizacao> itens = await query.Skip(skip).Take(tamanhoPagina).AsNoTracking().ToListAsync();

            return (itens, totalPaginas);
        }

        public async Task RemoverAsync(Guid id)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            var entidade = await context.Set<ControleSincronizacao>().FindAsync(id);
            if (entidade != null)
            {
                context.Set<ControleSincronizacao>().Remove(entidade);
                await context.SaveChangesAsync();
            }
        }

        public async Task<ControleSincronizacao> UltimaSincronizacao(Guid terminalId)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            return await context.Set<ControleSincronizacao>()
                .AsQueryable()
                .Where(e => e.TerminalId == terminalId)
                .OrderByDescending(e => e.UltimaDataUpload)
                .AsNoTracking()
                .FirstOrDefaultAsync();
        }

        public async Task RegistrarSincronizacaoAsync(Guid terminalId, DateTime ultimaDataUpload, DateTime ultimaDataDownload)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            // This query is tracked, so the property changes made below are detected and written
            // by SaveChangesAsync without setting a state.
            var controle = await context.Set<ControleSincronizacao>()
                .Where(e => e.TerminalId == terminalId)
                .OrderByDescending(e => e.UltimaDataUpload)
                .ThenByDescending(e => e.UltimaDataDownload)
                .FirstOrDefaultAsync();

            // On a terminal's first sync, a row with a new Id is inserted; later calls update that
            // row instead of adding more.
            if (controle == null)
            {
                controle = new ControleSincronizacao
                {
                    Id = Guid.NewGuid(),
                    TerminalId = terminalId,
                    UltimaDataUpload = ultimaDataUpload,
                    UltimaDataDownload = ultimaDataDownload
                };
                context.Entry(controle).State = Microsoft.EntityFrameworkCore.EntityState.Added;
            }
            else
            {
                controle.UltimaDataUpload = ultimaDataUpload;
                controle.UltimaDataDownload = ultimaDataDownload;
            }
            await context.SaveChangesAsync();
        }
    }
}
