/*
 * Reads and writes receivable records (ContaReceber), opening a fresh short-lived context in each
 * public method so no tracked state carries over between calls. Reads run without tracking.
 * Pending accounts (not deleted, no payment date) come from one private query builder that the
 * paged list, the summary and the option list all reuse, so their filters agree. Paid amounts are
 * summed from non-deleted history rows and subtracted from what is owed. Writes stamp audit fields
 * by reflection, and removal only sets DeletedAt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Models;

namespace PrinoZo.Data.Repositories.Implementations
{
    public class ContaReceberRepository : RepositoryDbContextFactory, IContaReceberRepository
    {
        public ContaReceberRepository(IDbContextFactory<AppDbContext> dbContextFactory) : base(dbContextFactory)
        {
        }

        /// <summary>
        /// Paging is 1-based: pagina 3 with size 50 skips 100 rows, and pagina 0 or below clamps
        /// the skip to 0 so the first page comes back.
        /// </summary>
        public async Task<(IEnumerable<ContaReceber> Items, int Total)> ListarTodosAsync(
            int pagina = 1,
            int tamanhoPagina = 50,
            Func<IQueryable<ContaReceber>, IQueryable<ContaReceber>>? filtro = null)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            var query = context.Set<ContaReceber>().AsNoTracking();

            if (filtro != null)
                query = filtro(query);

            // The count runs after the caller's filter but before Skip/Take, so Total covers every
            // page, not just the one returned.
            var total = await query.CountAsync();

            var items = await query
                .OrderBy(c => c.CreatedAt)
                .Skip(Math.Max(0, (pagina - 1) * tamanhoPagina))
                .Take(tamanhoPagina)
                .ToListAsync();

            return (items, total);
        }

        /// <summary>
        /// Loads festa, prenda, person and only non-deleted history, and returns null when the id
        /// is absent. AsSplitQuery sends one SQL query per collection include instead of one wide
        /// join. The result is untracked, so any edits must be saved through AtualizarAsync.
        /// </summary>
        public async Task<ContaReceber?> BuscarPorIdAsync(Guid id)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            return await context.Set<ContaReceber>()
                .Include(e => e.FestaLeilao)
                    .ThenInclude(e => e.Festa)
                .Include(e => e.FestaLeilao)
                    .ThenInclude(e => e.Prenda)
                    .ThenInclude(e => e.Prenda)
                .Include(e => e.Pessoa)
                .Include(e => e.Historico.Where(h => h.DeletedAt == null))
                .AsSplitQuery()
                .AsNoTracking()
                .FirstOrDefaultAsync(e => e.Id == id);
        }

        /// <summary>
        /// Sorting by CreatedAt and then Id gives ties a fixed order, so consecutive pages neither
        /// repeat nor skip rows.
        /// </summary>
        public async Task<IReadOnlyList<ContaReceberComSaldo>> ListarPendentesComSaldoAsync(
            ContaReceberFiltro filtro,
            int pagina,
            int tamanhoPagina,
            CancellationToken cancellationToken = default)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync(cancellationToken);

            var contas = await CriarConsultaPendentes(context, filtro)
                .Include(e => e.Pessoa)
                .Include(e => e.FestaLeilao)
                    .ThenInclude(e => e.Festa)
                .Include(e => e.FestaLeilao)
                    .ThenInclude(e => e.Prenda)
                    .ThenInclude(e => e.Prenda)
                .Include(e => e.Historico.Where(h => h.DeletedAt == null))
                .AsSplitQuery()
                .OrderBy(e => e.CreatedAt)
                .ThenBy(e => e.Id)
                .Skip(Math.Max(0, (pagina - 1) * tamanhoPagina))
                .Take(tamanhoPagina)
                .ToListAsync(cancellationToken);

            // An empty page returns at once, skipping the history query.
            if (contas.Count == 0)
                return Array.Empty<ContaReceberComSaldo>();

            var ids = contas.Select(c => c.Id).ToList();
            // Sums paid history per account for just this page's ids in one grouped query.
            // Accounts with no history are missing from the dictionary, and GetValueOrDefault
            // gives them 0.
            var pagos = await context.Set<ContaReceberHistorico>()
                .Where(h => h.DeletedAt == null && ids.Contains(h.ContaReceberId))
                .GroupBy(h => h.ContaReceberId)
                .Select(g => new { ContaReceberId = g.Key, Total = g.Sum(h => (decimal?)h.Valor) ?? 0 })
                .ToDictionaryAsync(x => x.ContaReceberId, x => x.Total, cancellationToken);

            return contas
                .Select(c => new ContaReceberComSaldo(c, pagos.GetValueOrDefault(c.Id)))
                .ToList();
        }

        /// <summary>
        /// Covers every pending account that matches, with no paging. For example, pending cards of
        /// 100 + 10 − 5 and 50 owe 155; with 30 already paid, the balance returned is 125.
        /// </summary>
        public async Task<ContaReceberResumo> ObterResumoPendentesAsync(
            ContaReceberFiltro filtro,
            CancellationToken cancellationToken = default)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync(cancellationToken);
            var consulta = CriarConsultaPendentes(context, filtro);

            // ids stays an IQueryable, so Contains becomes a SQL subquery instead of loading the
            // ids into memory.
            var ids = consulta.Select(c => c.Id);
            // Grouping on a constant folds all matching history into one row; with no history
            // FirstOrDefault returns null and the paid value falls back to 0.
            var agregados = await context.Set<ContaReceberHistorico>()
                .Where(h => h.DeletedAt == null && ids.Contains(h.ContaReceberId))
                .GroupBy(h => 1)
                .Select(g => new
                {
                    ValorPago = g.Sum(h => (decimal?)h.Valor) ?? 0
                })
                .FirstOrDefaultAsync(cancellationToken);

            // Count and sum run as separate queries over the same pending filter; the nullable
            // cast makes an empty set sum to 0 instead of throwing. The amount to receive is the
            // cards' balance: value + surcharge - discount, less what was already paid.
            return new ContaReceberResumo(
                await consulta.CountAsync(cancellationToken),
                (await consulta.SumAsync(c => (decimal?)(c.Valor + c.Acrescimo - c.Desconto), cancellationToken) ?? 0) - (agregados?.ValorPago ?? 0));
        }

        /// <summary>
        /// Gives the distinct person, festa and Diversos combinations found among pending accounts,
        /// optionally limited to one creator, for use as filter choices.
        /// </summary>
        public async Task<IReadOnlyList<ContaReceberOpcao>> ListarOpcoesPendentesAsync(
            Guid? criadoPor,
            CancellationToken cancellationToken = default)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync(cancellationToken);
            // Only CriadoPor is set, so the person, festa and Diversos filters are left out.
            var filtro = new ContaReceberFiltro { CriadoPor = criadoPor };

            return await CriarConsultaPendentes(context, filtro)
                .Select(c => new ContaReceberOpcao(
                    c.PessoaId,
                    c.Pessoa.Nome,
                    c.FestaLeilao.FestaId,
                    c.FestaLeilao.Festa.Nome,
                    c.FestaLeilao.Prenda.Diversos))
                .Distinct()
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Only builds the query; nothing runs until a caller enumerates it. Each filter is added
        /// only when its value is present, so an empty filter returns all pending accounts.
        /// </summary>
        private static IQueryable<ContaReceber> CriarConsultaPendentes(
            AppDbContext context,
            ContaReceberFiltro filtro)
        {
            var consulta = context.Set<ContaReceber>()
                .AsNoTracking()
                .Where(e => e.DeletedAt == null && e.DataPgto == null);

            if (filtro.CriadoPor.HasValue)
                consulta = consulta.Where(e => e.CreatedBy == filtro.CriadoPor.Value);

            if (filtro.PessoaId.HasValue)
                consulta = consulta.Where(e => e.PessoaId == filtro.PessoaId.Value);

            if (filtro.FestaId.HasValue)
                consulta = consulta.Where(e => e.FestaLeilao.FestaId == filtro.FestaId.Value);

            if (filtro.Diversos.HasValue)
                consulta = consulta.Where(e => e.FestaLeilao.Prenda.Diversos == filtro.Diversos.Value);

            return consulta;
        }

        /// <summary>
        /// CreatedAt uses local time. CreatedBy falls back to Guid.Empty when no user is logged in.
        /// The property lookups are by name and are skipped if a property is absent.
        /// </summary>
        public async Task AdicionarAsync(ContaReceber entidade)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            entidade.GetType().GetProperty("CreatedAt")?.SetValue(entidade, DateTime.Now);
            entidade.GetType().GetProperty("CreatedBy")?.SetValue(entidade, Program.Usuario?.Id ?? Guid.Empty);
            // Setting the entry state attaches the passed object directly as an insert, without
            // copying it.
            context.Entry(entidade).State = EntityState.Added;
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Marking the entry Modified writes every column from the passed object. CreatedAt and
        /// CreatedBy must therefore still hold their loaded values, or they are overwritten.
        /// </summary>
        public async Task AtualizarAsync(ContaReceber entidade)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            entidade.GetType().GetProperty("UpdatedAt")?.SetValue(entidade, DateTime.Now);
            context.Entry(entidade).State = EntityState.Modified;
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// This is a soft delete. An unknown id does nothing and raises no error.
        /// </summary>
        public async Task RemoverAsync(Guid id)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();
            var entidade = await context.Set<ContaReceber>().FindAsync(id);
            if (entidade != null)
            {
                // FindAsync returns a tracked entity, so setting DeletedAt is enough for
                // SaveChanges to write the change.
                entidade.GetType().GetProperty("DeletedAt")?.SetValue(entidade, DateTime.Now);
                await context.SaveChangesAsync();
            }
        }
    }
}
