/*
 * Reads and writes auction records (FestaLeilao) through an injected context factory, opening and
 * disposing a fresh AppDbContext in every method, so no tracked entities are shared between calls.
 * The realized-auction reports all start from one filtered auction query. A second query maps each
 * of those auctions to its single earliest live receivable. The paged list, full report, summary,
 * count and option list then order, project or aggregate those two queries. The generic CRUD
 * methods stamp audit timestamps through reflection, and removal only sets DeletedAt instead of
 * deleting the row.
 */
using Microsoft.EntityFrameworkCore;
using PrinoZo.Data;
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Models;

namespace PrinoZo.Data.Repositories.Implementations
{
    /// <summary>
    /// Every method gets its context from the inherited DbContextFactory, so returned entities are
    /// detached and any change must go back through AtualizarAsync or AdicionarAsync.
    /// </summary>
    public class FestaLeilaoRepository : RepositoryDbContextFactory, IFestaLeilaoRepository
    {
        /// <summary>
        /// Construtor do repositório de FestaLeilao
        /// </summary>
        public FestaLeilaoRepository(IDbContextFactory<AppDbContext> dbContextFactory)
            : base(dbContextFactory)
        {
        }

        #region Métodos Específicos para FestaLeilao

        /// <summary>
        /// Pages over auctions rather than receivables, then loads the receivable rows for just
        /// that page; the totals are optional because they need a separate aggregate query.
        /// </summary>
        public async Task<LeiloesRealizadosPagina> ListarRealizadosAsync(
            LeilaoRealizadoFiltro filtro,
            int pagina,
            int tamanhoPagina,
            bool calcularResumo = true,
            CancellationToken cancellationToken = default)
        {
            using var context = await DbContextFactory.CreateDbContextAsync(cancellationToken);

            var totalRegistros = 0;
            decimal total = 0;
            decimal totalPrincipal = 0;
            decimal totalDiversos = 0;

            if (calcularResumo)
            {
                // Grouping by a constant folds every row into one group, giving all totals in a
                // single round trip; with no matching rows there is no group and the result is
                // null. Each receivable counts as Valor + Acrescimo - Desconto, e.g. 100 + 10 - 5
                // = 105, and goes to TotalPrincipal or TotalDiversos by LeilaoPrincipal, so Total
                // always equals their sum.
                var resumo = await CriarConsultaContasRealizadas(context, filtro)
                    .GroupBy(_ => 1)
                    .Select(grupo => new
                    {
                        Quantidade = grupo.Count(),
                        Total = grupo.Sum(c => c.Valor + c.Acrescimo - c.Desconto),
                        TotalPrincipal = grupo.Sum(c => c.FestaLeilao.LeilaoPrincipal
                            ? c.Valor + c.Acrescimo - c.Desconto
                            : 0),
                        TotalDiversos = grupo.Sum(c => !c.FestaLeilao.LeilaoPrincipal
                            ? c.Valor + c.Acrescimo - c.Desconto
                            : 0)
                    })
                    .FirstOrDefaultAsync(cancellationToken);

                // Null means no rows matched, so every figure falls back to zero.
                totalRegistros = resumo?.Quantidade ?? 0;
                total = resumo?.Total ?? 0;
                totalPrincipal = resumo?.TotalPrincipal ?? 0;
                totalDiversos = resumo?.TotalDiversos ?? 0;
            }

            // Page numbers are 1-based and anything below 1 acts as page 1, e.g. pagina 3 with
            // tamanhoPagina 20 skips 40 auctions; only Ids are fetched so the ordering and paging
            // stay in SQL.
            var paginaIds = await OrdenarLeiloesRealizados(
                CriarConsultaLeiloesRealizados(context, filtro),
                filtro.Ordem)
                .Skip(Math.Max(0, pagina - 1) * tamanhoPagina)
                .Take(tamanhoPagina)
                .Select(e => e.Id)
                .ToListAsync(cancellationToken);

            IReadOnlyList<LeilaoRealizadoItem> itens = Array.Empty<LeilaoRealizadoItem>();

            if (paginaIds.Count > 0)
            {
                // Remembers each Id's position in the ordered page, because the receivable query
                // below returns rows by CreatedAt instead of the requested order.
                var posicao = paginaIds
                    .Select((id, indice) => new { id, indice })
                    .ToDictionary(item => item.id, item => item.indice);

                // May return several rows per auction when it has more than one live receivable;
                // the CreatedAt then Id ordering makes the earliest one come first.
                var itensConsultados = await ProjetarItens(
                    context.Set<ContaReceber>()
                        .AsNoTracking()
                        .Where(c => c.DeletedAt == null && paginaIds.Contains(c.FestaLeilaoId))
                        .OrderBy(c => c.CreatedAt)
                        .ThenBy(c => c.Id))
                    .ToListAsync(cancellationToken);

                // Keeps the first row per auction Id, which is the same earliest receivable that
                // CriarConsultaContasRealizadas picks, so the page agrees with the summary; then
                // restores the page order from posicao.
                itens = itensConsultados
                    .GroupBy(item => item.Id)
                    .Select(grupo => grupo.First())
                    .OrderBy(item => posicao[item.Id])
                    .ToList();
            }

            // When calcularResumo is false the totals stay zero and ResumoCalculado tells the
            // caller not to show them.
            return new LeiloesRealizadosPagina
            {
                Itens = itens,
                ResumoCalculado = calcularResumo,
                TotalRegistros = totalRegistros,
                Total = total,
                TotalPrincipal = totalPrincipal,
                TotalDiversos = totalDiversos
            };
        }

        /// <summary>
        /// Returns every matching row without paging, in the same order options as the paged list,
        /// each with its payment history attached.
        /// </summary>
        public async Task<IReadOnlyList<LeilaoRealizadoItem>> ListarRealizadosParaRelatorioAsync(
            LeilaoRealizadoFiltro filtro,
            CancellationToken cancellationToken = default)
        {
            using var context = await DbContextFactory.CreateDbContextAsync(cancellationToken);

            var itens = await ProjetarItens(OrdenarContasRealizadas(
                CriarConsultaContasRealizadas(context, filtro),
                filtro.Ordem))
                .ToListAsync(cancellationToken);

            // No rows means no receivables to look up, so the payment query is skipped.
            if (itens.Count == 0)
            {
                return itens;
            }

            // Not executed here; it becomes a subquery inside the Contains below, so the database
            // filters the history to exactly the receivables in the report.
            var contasIds = CriarConsultaContasRealizadas(context, filtro)
                .Select(c => c.Id);
            var pagamentos = await context.Set<ContaReceberHistorico>()
                .AsNoTracking()
                .Where(h => h.DeletedAt == null && contasIds.Contains(h.ContaReceberId))
                .Select(h => new
                {
                    h.ContaReceberId,
                    h.Valor,
                    h.FormaPgto
                })
                .ToListAsync(cancellationToken);

            // Builds one payment list per receivable so each report row is filled with a single
            // dictionary lookup instead of a query per row.
            var pagamentosPorConta = pagamentos
                .GroupBy(p => p.ContaReceberId)
                .ToDictionary(
                    grupo => grupo.Key,
                    grupo => (IReadOnlyList<LeilaoPagamentoResumo>)grupo
                        .Select(p => new LeilaoPagamentoResumo(p.Valor, p.FormaPgto))
                        .ToList());

            foreach (var item in itens)
            {
                // Receivables with no live history get an empty list, so Pagamentos is never null
                // for callers.
                item.Pagamentos = pagamentosPorConta.GetValueOrDefault(item.ContaId)
                    ?? Array.Empty<LeilaoPagamentoResumo>();
            }

            return itens;
        }

        /// <summary>
        /// Same aggregate as the optional summary in ListarRealizadosAsync, returning zeros when
        /// nothing matches.
        /// </summary>
        public async Task<LeiloesRealizadosResumo> ObterResumoRealizadosAsync(
            LeilaoRealizadoFiltro filtro,
            CancellationToken cancellationToken = default)
        {
            using var context = await DbContextFactory.CreateDbContextAsync(cancellationToken);

            var resumo = await CriarConsultaContasRealizadas(context, filtro)
                .GroupBy(_ => 1)
                .Select(grupo => new
                {
                    Quantidade = grupo.Count(),
                    Total = grupo.Sum(c => c.Valor + c.Acrescimo - c.Desconto),
                    TotalPrincipal = grupo.Sum(c => c.FestaLeilao.LeilaoPrincipal
                        ? c.Valor + c.Acrescimo - c.Desconto
                        : 0),
                    TotalDiversos = grupo.Sum(c => !c.FestaLeilao.LeilaoPrincipal
                        ? c.Valor + c.Acrescimo - c.Desconto
                        : 0)
                })
                .FirstOrDefaultAsync(cancellationToken);

            return new LeiloesRealizadosResumo(
                resumo?.Quantidade ?? 0,
                resumo?.Total ?? 0,
                resumo?.TotalPrincipal ?? 0,
                resumo?.TotalDiversos ?? 0);
        }

        /// <summary>
        /// Counts auctions, not receivables, with every selected filter applied, so it matches the
        /// number of rows the paged list can reach.
        /// </summary>
        public async Task<int> ContarRealizadosAsync(
            LeilaoRealizadoFiltro filtro,
            CancellationToken cancellationToken = default)
        {
            using var context = await DbContextFactory.CreateDbContextAsync(cancellationToken);

            return await CriarConsultaLeiloesRealizados(context, filtro, aplicarFiltrosSelecionados: true)
                .CountAsync(cancellationToken);
        }

        /// <summary>
        /// Skips the festa, prenda, arrematador, lote and principal filters so the choices do not
        /// shrink to the current selection; Distinct runs in SQL and yields one option per distinct
        /// combination of the projected values.
        /// </summary>
        public async Task<IReadOnlyList<LeilaoRealizadoOpcao>> ListarOpcoesRealizadosAsync(
            LeilaoRealizadoFiltro filtro,
            CancellationToken cancellationToken = default)
        {
            using var context = await DbContextFactory.CreateDbContextAsync(cancellationToken);

            return await CriarConsultaLeiloesRealizados(context, filtro, aplicarFiltrosSelecionados: false)
                .Select(e => new LeilaoRealizadoOpcao(
                    e.FestaId,
                    e.Festa.Nome,
                    e.Prenda.PrendaId,
                    e.Prenda.Prenda.Nome,
                    e.Prenda.Prenda.Tipo,
                    e.LeilaoPrincipal,
                    e.ArrematadorId,
                    e.Arrematador.Nome,
                    e.Prenda.Lote))
                .Distinct()
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Returns null for an unknown or soft-deleted Id; the split query keeps the Telefones
        /// collection include from multiplying the joined rows.
        /// </summary>
        public async Task<FestaLeilao?> BuscarCompletoParaReimpressaoAsync(
            Guid id,
            CancellationToken cancellationToken = default)
        {
            using var context = await DbContextFactory.CreateDbContextAsync(cancellationToken);

            return await context.Set<FestaLeilao>()
                .AsNoTracking()
                .Where(e => e.Id == id && e.DeletedAt == null)
                .AsSplitQuery()
                .Include(e => e.Festa)
                .Include(e => e.Prenda)
                    .ThenInclude(p => p.Prenda)
                .Include(e => e.Arrematador)
                    .ThenInclude(p => p.Telefones)
                .Include(e => e.DoadoPara)
                .FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// The date range is half-open, from DataInicio inclusive to DataFimExclusiva exclusive.
        /// Only auctions with at least one live receivable qualify, which guarantees the
        /// per-auction receivable query always finds one.
        /// </summary>
        private static IQueryable<FestaLeilao> CriarConsultaLeiloesRealizados(
            AppDbContext context,
            LeilaoRealizadoFiltro filtro,
            bool aplicarFiltrosSelecionados = true)
        {
            var query = context.Set<FestaLeilao>()
                .AsNoTracking()
                .Where(e => e.DeletedAt == null
                    && e.CreatedAt >= filtro.DataInicio
                    && e.CreatedAt < filtro.DataFimExclusiva
                    && e.ContasReceber.Any(c => c.DeletedAt == null));

            // Applied even when the selected filters are skipped, so option lists stay limited to
            // the creator's own auctions.
            if (filtro.CriadoPor.HasValue)
            {
                query = query.Where(e => e.CreatedBy == filtro.CriadoPor.Value);
            }

            // The option-list path stops here, keeping only the date range, live-receivable and
            // creator conditions.
            if (!aplicarFiltrosSelecionados)
            {
                return query;
            }

            if (filtro.FestaId.HasValue)
            {
                query = query.Where(e => e.FestaId == filtro.FestaId.Value);
            }

            if (filtro.PrendaId.HasValue)
            {
                query = query.Where(e => e.Prenda.PrendaId == filtro.PrendaId.Value);
            }

            if (filtro.ArrematadorId.HasValue)
            {
                query = query.Where(e => e.ArrematadorId == filtro.ArrematadorId.Value);
            }

            // Blank or whitespace lote means no lote filter; otherwise the match is exact
            // equality.
            if (!string.IsNullOrWhiteSpace(filtro.Lote))
            {
                query = query.Where(e => e.Prenda.Lote == filtro.Lote);
            }

            if (filtro.LeilaoPrincipal.HasValue)
            {
                query = query.Where(e => e.LeilaoPrincipal == filtro.LeilaoPrincipal.Value);
            }

            return query;
        }

        /// <summary>
        /// Yields exactly one receivable per qualifying auction: the earliest live one by
        /// CreatedAt, with Id breaking ties. Because of this, counts and sums over it are per
        /// auction.
        /// </summary>
        private static IQueryable<ContaReceber> CriarConsultaContasRealizadas(
            AppDbContext context,
            LeilaoRealizadoFiltro filtro)
        {
            return CriarConsultaLeiloesRealizados(context, filtro)
                .SelectMany(e => e.ContasReceber
                    .Where(c => c.DeletedAt == null)
                    .OrderBy(c => c.CreatedAt)
                    .ThenBy(c => c.Id)
                    .Take(1));
        }

        /// <summary>
        /// Mirrors OrdenarLeiloesRealizados through the FestaLeilao navigation so the report and
        /// the paged list sort alike; the default is Sequencia.
        /// </summary>
        private static IOrderedQueryable<ContaReceber> OrdenarContasRealizadas(
            IQueryable<ContaReceber> query,
            OrdemLeiloes ordem)
            => ordem switch
            {
                OrdemLeiloes.Arrematador => query.OrderBy(c => c.FestaLeilao.Arrematador.Nome).ThenBy(c => c.FestaLeilao.Id),
                OrdemLeiloes.Lote => query.OrderBy(c => c.FestaLeilao.Prenda.Lote).ThenBy(c => c.FestaLeilao.Id),
                _ => query.OrderBy(c => c.FestaLeilao.Sequencia).ThenBy(c => c.FestaLeilao.Id)
            };

        /// <summary>
        /// The trailing Id ordering makes equal keys sort deterministically, so paging neither
        /// repeats nor skips auctions that share a name, lote or sequence.
        /// </summary>
        private static IOrderedQueryable<FestaLeilao> OrdenarLeiloesRealizados(
            IQueryable<FestaLeilao> query,
            OrdemLeiloes ordem)
            => ordem switch
            {
                OrdemLeiloes.Arrematador => query.OrderBy(e => e.Arrematador.Nome).ThenBy(e => e.Id),
                OrdemLeiloes.Lote => query.OrderBy(e => e.Prenda.Lote).ThenBy(e => e.Id),
                _ => query.OrderBy(e => e.Sequencia).ThenBy(e => e.Id)
            };

        /// <summary>
        /// Id is the auction Id and ContaId the receivable Id; DoadoParaNome is null when the
        /// auction has no recipient.
        /// </summary>
        private static IQueryable<LeilaoRealizadoItem> ProjetarItens(IQueryable<ContaReceber> query)
        {
            return query.Select(c => new LeilaoRealizadoItem
            {
                Id = c.FestaLeilao.Id,
                ContaId = c.Id,
                FestaId = c.FestaLeilao.FestaId,
                PrendaId = c.FestaLeilao.Prenda.PrendaId,
                ArrematadorId = c.FestaLeilao.ArrematadorId,
                FestaNome = c.FestaLeilao.Festa.Nome,
                ArrematadorNome = c.FestaLeilao.Arrematador.Nome,
                DoadoParaNome = c.FestaLeilao.DoadoPara != null ? c.FestaLeilao.DoadoPara.Nome : null,
                Sequencia = c.FestaLeilao.Sequencia,
                PrendaNome = c.FestaLeilao.Prenda.Prenda.Nome,
                Lote = c.FestaLeilao.Prenda.Lote,
                LoteSufixo = c.FestaLeilao.LoteSufixo,
                LeilaoPrincipal = c.FestaLeilao.LeilaoPrincipal,
                Valor = c.Valor,
                Desconto = c.Desconto,
                Acrescimo = c.Acrescimo,
                Vencimento = c.Vencimento,
                DataPgto = c.DataPgto
            });
        }

        #endregion

        #region Métodos Genéricos (implementação da interface)

        /// <summary>
        /// Applies no DeletedAt condition itself, so any such restriction must come from filtro;
        /// TotalPaginas rounds up, e.g. 101 rows at 50 per page gives 3, and zero rows gives 0.
        /// </summary>
        public async Task<(IEnumerable<FestaLeilao> Itens, int TotalPaginas)> ListarTodosAsync(
            int pagina = 1,
            int tamanhoPagina = 50,
            Func<IQueryable<FestaLeilao>, IQueryable<FestaLeilao>>? filtro = null)
        {
            using var context = await DbContextFactory.CreateDbContextAsync();

            // AsNoTracking is added later in the chain, so the loaded entities are still
            // untracked.
            var query = context.Set<FestaLeilao>().AsQueryable();

            // Aplicar filtro se fornecido
            if (filtro != null)
            {
                // Filtering before counting keeps TotalPaginas consistent with the rows actually
                // paged.
                query = filtro(query);
            }

            // Contar total de registros
            var totalRegistros = await query.CountAsync();

            // Calcular total de páginas
            var totalPaginas = (int)Math.Ceiling(totalRegistros / (double)tamanhoPagina);

            // Calcular skip
            var skip = Math.Max(0, (pagina - 1) * tamanhoPagina);

            // Buscar itens paginados
            var itens = await query
                .OrderByDescending(e => e.CreatedAt)
                .Skip(skip)
                .Take(tamanhoPagina)
                .Include(e => e.Festa)
                .Include(e => e.Prenda)
                    .ThenInclude(p => p.Prenda)
                .Include(e => e.Arrematador)
                    .ThenInclude(p => p.Telefones)
                .Include(e => e.DoadoPara)
                .Include(e => e.EntregasGado)
                    .ThenInclude(e => e.Pessoa)
                        .ThenInclude(p => p.Telefones)
                .Include(e => e.EntregasGado)
                    .ThenInclude(e => e.Festa)
                .AsNoTracking()
                .ToListAsync();

            return (itens, totalPaginas);
        }

        /// <summary>
        /// Delegates to the reimpression lookup, so soft-deleted auctions return null here too and
        /// the same related data is loaded.
        /// </summary>
        public async Task<FestaLeilao?> BuscarPorIdAsync(Guid id)
        {
            return await BuscarCompletoParaReimpressaoAsync(id);
        }

        /// <summary>
        /// CreatedAt uses local time and CreatedBy takes the current user's Id from Program.Usuario
        /// when one is set.
        /// </summary>
        public async Task AdicionarAsync(FestaLeilao entidade)
        {
            using var context = await DbContextFactory.CreateDbContextAsync();

            // Aplicar campos de auditoria
            entidade.GetType().GetProperty("CreatedAt")?.SetValue(entidade, DateTime.Now);
            // GetProperty returns null for a missing property, so the null-conditional call
            // silently skips the assignment instead of throwing.
            entidade.GetType().GetProperty("CreatedBy")?.SetValue(entidade, Program.Usuario?.Id ?? Guid.Empty);

            // Marking the entry Added attaches the detached object to this short-lived context so
            // SaveChangesAsync inserts it.
            context.Entry(entidade).State = EntityState.Added;
            await context.SaveChangesAsync();
        }

        public async Task AtualizarAsync(FestaLeilao entidade)
        {
            using var context = await DbContextFactory.CreateDbContextAsync();

            // Aplicar campos de auditoria
            entidade.GetType().GetProperty("UpdatedAt")?.SetValue(entidade, DateTime.Now);

            // Marking the whole entry Modified writes every mapped column from the passed object,
            // so it must carry the current values of all fields, including the creation audit
            // fields.
            context.Entry(entidade).State = EntityState.Modified;
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Soft delete: an unknown Id is a no-op, and the row stays in the table with DeletedAt
        /// set.
        /// </summary>
        public async Task RemoverAsync(Guid id)
        {
            using var context = await DbContextFactory.CreateDbContextAsync();

            // FindAsync returns a tracked entity, which is why setting DeletedAt by reflection is
            // detected and saved without marking the entry.
            var entidade = await context.Set<FestaLeilao>().FindAsync(id);
            if (entidade != null)
            {
                // Soft delete - marcar como deletado
                entidade.GetType().GetProperty("DeletedAt")?.SetValue(entidade, DateTime.Now);

                await context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Counts within one festa; soft-deleted rows are excluded only if filtro does so.
        /// </summary>
        public async Task<int> CountAsync(Guid festaId, Func<IQueryable<FestaLeilao>, IQueryable<FestaLeilao>>? filtro = null)
        {
            using var context = await DbContextFactory.CreateDbContextAsync();

            var query = context.Set<FestaLeilao>().AsQueryable()
                .Where(e => e.FestaId == festaId);

            if (filtro != null)
            {
                query = filtro(query);
            }

            return await query.CountAsync();
        }


        /// <summary>
        /// Lists main auctions of one festa that were not re-auctioned, optionally limited to one
        /// creator, for cattle delivery; the default page is 250 rows.
        /// </summary>
        public async Task<(IEnumerable<FestaLeilao> Itens, int TotalPaginas)> ListarParaEntregaGadoAsync(
            Guid festaId,
            Guid? criadoPor,
            int pagina = 1,
            int tamanhoPagina = 250)
        {
            using var context = await DbContextFactory.CreateDbContextAsync();

            IQueryable<FestaLeilao> query = context.Set<FestaLeilao>()
                .Where(e => e.DeletedAt == null)
                .Where(e => e.Releiloada == false && e.LeilaoPrincipal == true && e.FestaId == festaId);

            if (criadoPor.HasValue)
            {
                query = query.Where(e => e.CreatedBy == criadoPor.Value);
            }

            var totalRegistros = await query.CountAsync();
            // Rounds up, e.g. 251 rows at 250 per page gives 2 pages.
            var totalPaginas = (int)Math.Ceiling(totalRegistros / (double)tamanhoPagina);
            var skip = Math.Max(0, (pagina - 1) * tamanhoPagina);

            // Newest first; the split query avoids one huge join across the nested EntregasGado
            // and Telefones collections.
            var itens = await query
                .OrderByDescending(e => e.CreatedAt)
                .Skip(skip)
                .Take(tamanhoPagina)
                .Include(e => e.Festa)
                .Include(e => e.Prenda)
                    .ThenInclude(p => p.Prenda)
                .Include(e => e.Arrematador)
                    .ThenInclude(p => p.Telefones)
                .Include(e => e.DoadoPara)
                .Include(e => e.EntregasGado)
                    .ThenInclude(e => e.Pessoa)
                        .ThenInclude(p => p.Telefones)
                .Include(e => e.EntregasGado)
                    .ThenInclude(e => e.Festa)
                .AsSplitQuery()
                .AsNoTracking()
                .ToListAsync();

            return (itens, totalPaginas);
        }
        /// <summary>
        /// Obtém resumo do dia para exibição no rodapé
        /// </summary>
        public async Task<(int TotalRegistros, decimal TotalValores, int TotalPagamentos, decimal ValorPagamentos)> ObterResumoDiaAsync(
            Guid festaId,
            DateTime dataInicio,
            DateTime dataFim)
        {
            using var context = await DbContextFactory.CreateDbContextAsync();

            // Filters on Data rather than CreatedAt, over the half-open range dataInicio to
            // dataFim, and loads only two columns so the split into principal and other auctions
            // is done in memory.
            var resumoBase = await context.Set<FestaLeilao>()
                .Where(e => e.DeletedAt == null)
                .Where(e => e.FestaId == festaId && e.Data >= dataInicio && e.Data < dataFim)
                .Select(e => new
                {
                    e.LeilaoPrincipal,
                    e.ValorArrematado
                })
                .AsNoTracking()
                .ToListAsync();

            // Main auctions feed the record count and total; every other auction is reported as a
            // payment, e.g. two main auctions of 100 and 50 plus one other of 30 give (2, 150, 1,
            // 30).
            var leiloesPrincipais = resumoBase.Where(e => e.LeilaoPrincipal).ToList();
            var pagamentosDiversos = resumoBase.Where(e => !e.LeilaoPrincipal).ToList();

            var totalRegistros = leiloesPrincipais.Count;
            var totalValores = leiloesPrincipais.Sum(e => e.ValorArrematado);

            var totalPagamentos = pagamentosDiversos.Count;
            var valorPagamentos = pagamentosDiversos.Sum(e => e.ValorArrematado);

            return (totalRegistros, totalValores, totalPagamentos, valorPagamentos);
        }

        #endregion
    }
}
