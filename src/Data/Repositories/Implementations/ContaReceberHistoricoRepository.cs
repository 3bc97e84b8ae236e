/*
 * Stores and queries payment-history records with a soft delete: RemoverAsync stamps DeletedAt
 * instead of deleting the row, and the list, summary and filter-option queries skip stamped rows.
 * Each method creates its own context from the injected factory and disposes it on return, so no
 * tracked state is kept between calls. Reads use AsNoTracking and return detached objects, which
 * AtualizarAsync can later attach and save. Audit timestamps are set by reflection on the entity
 * just before saving.
 */
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;

namespace PrinoZo.Data.Repositories.Implementations
{
    public class ContaReceberHistoricoRepository : RepositoryDbContextFactory, IContaReceberHistoricoRepository
    {
        public ContaReceberHistoricoRepository(IDbContextFactory<AppDbContext> dbContextFactory) : base(dbContextFactory)
        {
        }

        public async Task<ContaReceberHistorico?> BuscarPorIdAsync(Guid id)
        {
            // Criar uma nova instância do DbContext usando a factory para operação assíncrona
            using var context = await DbContextFactory.CreateDbContextAsync();

            // Loads the receivable with its person, its auction's festival and the auction's
            // prize, plus the cash register; AsSplitQuery sends each include branch as its own SQL
            // query. DeletedAt is not checked here, and null is returned when no row has the id.
            return await context.Set<ContaReceberHistorico>()
                .Include(e => e.ContaReceber)
                    .ThenInclude(d => d.FestaLeilao)
                        .ThenInclude(lc => lc.Festa)
                .Include(e => e.ContaReceber)
                    .ThenInclude(d => d.FestaLeilao)
                        .ThenInclude(c => c.Prenda)
                            .ThenInclude(fp => fp.Prenda)
                .Include(e => e.ContaReceber)
                    .ThenInclude(d => d.Pessoa)
                .Include(e => e.FestaCaixa)
                .AsNoTracking()
                .AsSplitQuery()
                .FirstOrDefaultAsync(e => e.Id == id);
        }

        /// <summary>
        /// One page of the payments not reversed, newest first, with the receivable's person,
        /// festival and prize; the second value is the page count.
        /// </summary>
        public async Task<(IEnumerable<ContaReceberHistorico> Itens, int TotalPaginas)> ListarTodosAsync(
            int pagina = 1,
            int tamanhoPagina = 50,
            Func<IQueryable<ContaReceberHistorico>, IQueryable<ContaReceberHistorico>>? filtro = null)
        {
            using var context = await DbContextFactory.CreateDbContextAsync();

            // The caller's filter is applied before counting, so the page count matches the
            // filtered set.
            var query = context.Set<ContaReceberHistorico>().Where(h => h.DeletedAt == null);
            if (filtro != null)
                query = filtro(query);

            // Rounds up: 101 rows with a page size of 50 give 101 / 50.0 = 2.02, so 3 pages; no
            // rows give 0.
            var totalPaginas = (int)Math.Ceiling(await query.CountAsync() / (double)tamanhoPagina);

            // The ordering must come before Skip and Take so that pages stay consistent between
            // calls.
            var itens = await query
                .OrderByDescending(h => h.CreatedAt)
                .Skip(Math.Max(0, (pagina - 1) * tamanhoPagina))
                .Take(tamanhoPagina)
                .Include(h => h.ContaReceber)
                    .ThenInclude(c => c.Pessoa)
                .Include(h => h.ContaReceber)
                    .ThenInclude(c => c.FestaLeilao)
                        .ThenInclude(l => l.Festa)
                .Include(h => h.ContaReceber)
                    .ThenInclude(c => c.FestaLeilao)
                        .ThenInclude(l => l.Prenda)
                            .ThenInclude(p => p.Prenda)
                .AsNoTracking()
                .AsSplitQuery()
                .ToListAsync();

            return (itens, totalPaginas);
        }

        public async Task<IReadOnlyList<ResumoPagamentoCaixa>> ObterResumoPorCaixaAsync(Guid festaCaixaId)
        {
            using var context = await DbContextFactory.CreateDbContextAsync();

            // Returns one total per payment method found for that register, summing Valor and
            // ordered by method; a register with no active payments gives an empty list.
            return await context.Set<ContaReceberHistorico>()
                .AsNoTracking()
                .Where(h => h.DeletedAt == null && h.FestaCaixaId == festaCaixaId)
                .GroupBy(h => h.FormaPgto)
                .OrderBy(g => g.Key)
                .Select(g => new ResumoPagamentoCaixa(g.Key, g.Sum(h => h.Valor)))
                .ToListAsync();
        }

        public async Task<IReadOnlyList<OpcaoFiltro>> ListarPessoasComPagamentosAsync(Guid? criadoPor)
        {
            using var context = await DbContextFactory.CreateDbContextAsync();

            var query = context.Set<ContaReceberHistorico>()
                .AsNoTracking()
                .Where(h => h.DeletedAt == null);

            // With no creator given, people from all users' payments are listed.
            if (criadoPor.HasValue)
            {
                query = query.Where(h => h.CreatedBy == criadoPor.Value);
            }

            // Distinct runs on the id and name pair in the database, so a person paying several
            // times appears once.
            var pessoas = await query
                .Select(h => new
                {
                    Id = h.ContaReceber.PessoaId,
                    Nome = h.ContaReceber.Pessoa.Nome
                })
                .Distinct()
                .OrderBy(p => p.Nome)
                .ToListAsync();

            // Maps to OpcaoFiltro in memory, on the already materialized list.
            return pessoas
                .Select(p => new OpcaoFiltro(p.Id, p.Nome))
                .ToList();
        }

        public async Task<IReadOnlyList<OpcaoFiltro>> ListarFestasComPagamentosAsync(Guid? criadoPor)
        {
            using var context = await DbContextFactory.CreateDbContextAsync();

            var query = context.Set<ContaReceberHistorico>()
                .AsNoTracking()
                .Where(h => h.DeletedAt == null);

            if (criadoPor.HasValue)
            {
                query = query.Where(h => h.CreatedBy == criadoPor.Value);
            }

            // The festival is reached through the receivable's auction, so the options are
            // festivals that have active payments.
            var festas = await query
                .Select(h => new
                {
                    Id = h.ContaReceber.FestaLeilao.FestaId,
                    Nome = h.ContaReceber.FestaLeilao.Festa.Nome
                })
                .Distinct()
                .OrderBy(f => f.Nome)
                .ToListAsync();

            return festas
                .Select(f => new OpcaoFiltro(f.Id, f.Nome))
                .ToList();
        }

        public async Task AdicionarAsync(ContaReceberHistorico entidade)
        {
            // Criar uma nova instância do DbContext usando a factory
            using var context = await DbContextFactory.CreateDbContextAsync();

            // CreatedBy gets the logged-in user's id, or Guid.Empty when no user is set; if a
            // property is missing, the null-conditional call skips it.
            entidade.GetType().GetProperty("CreatedAt")?.SetValue(entidade, DateTime.Now);
            entidade.GetType().GetProperty("CreatedBy")?.SetValue(entidade, Program.Usuario?.Id ?? Guid.Empty);

            // Anexar a entidade ao contexto e marcar como Added
            context.Entry(entidade).State = EntityState.Added;

            // Salvar as alterações
            await context.SaveChangesAsync();
        }

        public async Task AtualizarAsync(ContaReceberHistorico entidade)
        {
            // Criar uma nova instância do DbContext usando a factory
            using var context = await DbContextFactory.CreateDbContextAsync();

            // Marking the entity Modified writes every mapped column from the passed object, so it
            // must be fully populated; CreatedAt and CreatedBy are not set again here.
            entidade.GetType().GetProperty("UpdatedAt")?.SetValue(entidade, DateTime.Now);

            // Anexar a entidade ao contexto e marcar como Modified
            context.Entry(entidade).State = EntityState.Modified;

            // Salvar as alterações
            await context.SaveChangesAsync();
        }

        public async Task RemoverAsync(Guid id)
        {
            // Criar uma nova instância do DbContext usando a factory
            using var context = await DbContextFactory.CreateDbContextAsync();

            // FindAsync returns a tracked entity, so SaveChanges detects the DeletedAt change and
            // issues an update; an unknown id does nothing.
            var entidade = await context.Set<ContaReceberHistorico>().FindAsync(id);
            if (entidade != null)
            {
                entidade.GetType().GetProperty("DeletedAt")?.SetValue(entidade, DateTime.Now);
                await context.SaveChangesAsync();
            }
        }
    }
}
