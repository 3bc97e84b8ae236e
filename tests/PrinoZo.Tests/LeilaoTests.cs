/*
 * Replays auction-page work against a fresh BancoEmMemoria per test. Small factories build
 * festivals, lots, sales and receivables with explicit ids and navigations, and Gravar stores any
 * mix of them in one save. Each test then drives the festival-leilao, lot, cash-register,
 * receivable and person repositories with the same filters and in the same order as the view
 * models. The tests cover recording a sale with its donation links and receivable, the suffix and
 * daily sequence counts, the day summary, finding the user's open register, and a bidder's open
 * receivables. The register test sets the static Program.Usuario and clears it in finally.
 */
using PrinoZo.Data.Repositories.Implementations;
using PrinoZo.Helpers;
using PrinoZo.Models;
using PrinoZo.Tests.Apoio;

namespace PrinoZo.Tests;

/// <summary>
/// The auction jobs through the repositories the festival and auction pages call, with the same
/// filters and the same steps their view models take.
/// </summary>
public class LeilaoTests
{
    private static Pessoa NovaPessoa(string nome) => new() { Id = Guid.NewGuid(), Nome = nome };

    private static Festa NovaFesta() => new()
    {
        Id = Guid.NewGuid(), Nome = "Festa", Local = "Salão", Cidade = "Cidade", ResponsavelPromossoria = "Igreja",
        DataInicio = DateTime.Today, DataTermino = DateTime.Today, VencimentoPromossoria = DateTime.Today.AddDays(30)
    };

    /// <summary>
    /// Every lot gets lot number "1"; by default it is a main lot that is not yet auctioned.
    /// </summary>
    private static FestaPrendaSeparada NovoLote(Festa festa, Prenda prenda, bool diversos = false, bool leiloada = false) => new()
    {
        Id = Guid.NewGuid(), FestaId = festa.Id, Festa = festa, PrendaId = prenda.Id, Prenda = prenda, Lote = "1", Diversos = diversos, Leiloada = leiloada
    };

    /// <summary>
    /// Sequencia is fixed at 1. LeilaoPrincipal is the inverse of the lot's Diversos flag, the same
    /// pairing the sequence count filters on. Data is the sale day the daily counts use.
    /// </summary>
    private static FestaLeilao NovaVenda(FestaPrendaSeparada lote, Pessoa arrematador, string sufixo, DateTime data, decimal valor = 100m) => new()
    {
        Id = Guid.NewGuid(), PrendaSeparadaId = lote.Id, Prenda = lote, FestaId = lote.FestaId, Festa = lote.Festa,
        ArrematadorId = arrematador.Id, Arrematador = arrematador, LoteSufixo = sufixo, ValorArrematado = valor,
        Data = data, Sequencia = 1, LeilaoPrincipal = !lote.Diversos
    };

    /// <summary>
    /// The receivable is for the full hammer price; the caller chooses Vencimento.
    /// </summary>
    private static ContaReceber NovaConta(Pessoa pessoa, FestaLeilao venda, DateTime vencimento) => new()
    {
        Id = Guid.NewGuid(), PessoaId = pessoa.Id, Pessoa = pessoa, FestaLeilaoId = venda.Id, FestaLeilao = venda, Valor = venda.ValorArrematado, Vencimento = vencimento
    };

    private static void Gravar(BancoEmMemoria banco, params object[] entidades)
    {
        // One context per call; everything passed is inserted in a single SaveChanges.
        using var contexto = banco.CreateDbContext();
        contexto.AddRange(entidades);
        contexto.SaveChanges();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Venda_grava_arremate_conta_e_lote_leiloado_com_doador_e_donatario(bool diversos)
    {
        using var banco = new BancoEmMemoria();
        var festa = NovaFesta();
        var prenda = new Prenda { Id = Guid.NewGuid(), Nome = "Novilha" };
        var (comprador, donatario, doador) = (NovaPessoa("Comprador"), NovaPessoa("Donatário"), NovaPessoa("Doador"));
        var telefone = new PessoaTelefone { Id = Guid.NewGuid(), PessoaId = comprador.Id, Pessoa = comprador, Telefone = "55 9999-0000" };
        var lote = NovoLote(festa, prenda, diversos);
        // A Diversos lot exists only in memory until its first sale.
        Gravar(banco, diversos ? [festa, prenda, comprador, donatario, doador, telefone] : [lote, comprador, donatario, doador, telefone]);
        var lotes = new FestaPrendaSeparadaRepository(banco);
        var leiloes = new FestaLeilaoRepository(banco);
        var contas = new ContaReceberRepository(banco);

        // The bidder as SelecionarArrematador takes it: with the phones the receipts print.
        var arrematador = await new PessoaRepository(banco).BuscarPorIdAsync(comprador.Id);
        // The bidder must come back with its single phone loaded.
        Assert.Single(arrematador.Telefones);

        // SalvaFestaLeilao: a Diversos lot is stored with its first sale ("A").
        if (diversos) await lotes.AdicionarAsync(lote);
        // A sale of 250 with suffix "A", the first sale of the lot.
        var venda = NovaVenda(lote, arrematador, "A", DateTime.Now, 250m);
        venda.DoacaoPessoaId = donatario.Id;
        venda.DoadoPara = donatario;
        venda.DoadoPorId = doador.Id;
        venda.DoadoPor = doador;
        // The sale is stored with both donation links, to the recipient and from the donor.
        await leiloes.AdicionarAsync(venda);
        // The lot is marked as auctioned only after its sale is stored.
        lote.Leiloada = true;
        await lotes.AtualizarAsync(lote);
        // A Diversos receivable is due now, and a main one on the festival's
        // VencimentoPromossoria, 30 days ahead.
        await contas.AdicionarAsync(NovaConta(arrematador, venda, diversos ? DateTime.Now : festa.VencimentoPromossoria));

        // BuscarPorIdAsync must load DoadoPara and the lot's Prenda for the checks below.
        var lida = await leiloes.BuscarPorIdAsync(venda.Id);
        Assert.NotNull(lida);
        Assert.Equal("Donatário", lida.DoadoPara?.Nome);
        Assert.Equal(doador.Id, lida.DoadoPorId);
        // LeilaoPrincipal follows the lot type through NovaVenda: true only for the main case.
        Assert.Equal((!diversos, "Novilha", "A"), (lida.LeilaoPrincipal, lida.Prenda.Prenda.Nome, lida.LoteSufixo));
        Assert.True((await lotes.BuscarPorIdAsync(lote.Id))!.Leiloada);
        // Exactly one receivable exists for the sale, for the full 250.
        var (contasLidas, _) = await contas.ListarTodosAsync(1, 50, q => q.Where(c => c.FestaLeilaoId == venda.Id));
        Assert.Equal(250m, Assert.Single(contasLidas).Valor);
    }

    [Fact]
    public async Task Proxima_venda_recebe_sufixo_pelo_lote_e_sequencia_pelo_dia_e_tipo()
    {
        using var banco = new BancoEmMemoria();
        var (festa, outraFesta) = (NovaFesta(), NovaFesta());
        var prenda = new Prenda { Id = Guid.NewGuid(), Nome = "Novilha" };
        var pessoa = NovaPessoa("Comprador");
        var lote = NovoLote(festa, prenda, leiloada: true);
        var outroLote = NovoLote(festa, prenda, leiloada: true);
        var diversos = NovoLote(festa, prenda, diversos: true, leiloada: true);
        var loteOutraFesta = NovoLote(outraFesta, prenda, leiloada: true);
        // The lot has two sales, "A" today and "B" yesterday. The second lot, the Diversos lot and
        // the other festival's lot have one sale each today.
        Gravar(banco, festa, outraFesta, prenda, pessoa, lote, outroLote, diversos, loteOutraFesta,
            NovaVenda(lote, pessoa, "A", DateTime.Now), NovaVenda(lote, pessoa, "B", DateTime.Today.AddDays(-1)),
            NovaVenda(outroLote, pessoa, "A", DateTime.Now), NovaVenda(diversos, pessoa, "A", DateTime.Now),
            NovaVenda(loteOutraFesta, pessoa, "A", DateTime.Now));
        var leiloes = new FestaLeilaoRepository(banco);

        // CarregaLote: the lot's sales so far give the suffix.
        var vendasDoLote = await leiloes.CountAsync(lote.FestaId, q => q.Where(e => e.PrendaSeparadaId == lote.Id));
        // The lot's two sales, on any day, give "C", the third letter.
        Assert.Equal("C", SufixoLetra.GerarSufixo(vendasDoLote));

        // Today's sales of the same kind (main or Diversos) in this festival give the sequence.
        DateTime dataHojeInicio = DateTime.Today;
        // The last tick before midnight, so the inclusive upper bound below covers the whole of
        // today.
        DateTime dataHojeFim = DateTime.Today.AddDays(1).AddTicks(-1);
        // Counts today's main sales in this festival: the lot's "A" and the second lot's "A" make
        // 2. Yesterday's "B", the Diversos sale and the other festival's sale drop out.
        var principaisHoje = await leiloes.CountAsync(lote.FestaId, q => q.Where(e => e.LeilaoPrincipal == !lote.Diversos && e.Data >= dataHojeInicio && e.Data <= dataHojeFim));
        Assert.Equal(2, principaisHoje);
    }

    [Fact]
    public async Task Resumo_do_dia_separa_gado_e_diversos_e_conta_gado_pendente()
    {
        using var banco = new BancoEmMemoria();
        var festa = NovaFesta();
        var prenda = new Prenda { Id = Guid.NewGuid(), Nome = "Novilha" };
        var pessoa = NovaPessoa("Comprador");
        var gado = NovoLote(festa, prenda, leiloada: true);
        var diversos = NovoLote(festa, prenda, diversos: true, leiloada: true);
        var excluida = NovaVenda(gado, pessoa, "C", DateTime.Now, 1000m);
        excluida.DeletedAt = DateTime.Now;
        var loteExcluido = NovoLote(festa, prenda);
        loteExcluido.DeletedAt = DateTime.Now;
        // Today's main sales are 300 and 200.5, with 999 yesterday and the 1000 sale deleted;
        // Diversos has 40 today. Pending lots are two new main lots, one deleted main lot and one
        // new Diversos lot. The second festival has nothing.
        Gravar(banco, festa, NovaFesta(), prenda, pessoa, gado, diversos, excluida,
            NovaVenda(gado, pessoa, "A", DateTime.Now, 300m), NovaVenda(gado, pessoa, "B", DateTime.Now, 200.5m),
            NovaVenda(gado, pessoa, "Z", DateTime.Today.AddDays(-1), 999m), NovaVenda(diversos, pessoa, "A", DateTime.Now, 40m),
            NovoLote(festa, prenda), NovoLote(festa, prenda), loteExcluido, NovoLote(festa, prenda, diversos: true));

        // CarregarResumoDia.
        var resumo = await new FestaLeilaoRepository(banco).ObterResumoDiaAsync(festa.Id, DateTime.Today, DateTime.Today.AddDays(1));
        // Two main sales, 300 + 200.5 = 500.5, and one Diversos sale of 40; the deleted 1000 and
        // yesterday's 999 are left out.
        Assert.Equal((2, 500.5m, 1, 40m), resumo);
        // Only the two new main lots count: auctioned, deleted and Diversos lots are excluded.
        Assert.Equal(2, await new FestaPrendaSeparadaRepository(banco).ObterQuantidadeGadoPendenteAsync(festa.Id));
    }

    [Fact]
    public async Task Abrir_caixa_grava_o_valor_e_a_pagina_da_festa_acha_o_caixa_aberto_do_usuario()
    {
        using var banco = new BancoEmMemoria();
        var festa = NovaFesta();
        Gravar(banco, festa);
        var caixas = new FestaCaixaRepository(banco);
        // A non-admin user who owns the registers created while it is set.
        var usuario = new Terminal { Id = Guid.NewGuid(), Nome = "Caixa 1", IsAdmin = false, Login = "c1", Senha = "", TokenAutenticacao = "", Salt = "" };
        try
        {
            // Registers added while Program.Usuario is set carry its Id as CreatedBy, which the
            // search below relies on.
            Program.Usuario = usuario;
            // Already closed, so the open-register filter skips it.
            await caixas.AdicionarAsync(new FestaCaixa { Id = Guid.NewGuid(), FestaId = festa.Id, Festa = festa, ValorAbertura = 150.25m, Fechamento = DateTime.Now });
            var aberto = new FestaCaixa { Id = Guid.NewGuid(), FestaId = festa.Id, Festa = festa, ValorAbertura = 80m };
            await caixas.AdicionarAsync(aberto);
            Program.Usuario = null!;
            // Created with no user set, so it never matches this user's id.
            await caixas.AdicionarAsync(new FestaCaixa { Id = Guid.NewGuid(), FestaId = festa.Id, Festa = festa, ValorAbertura = 10m });

            // FestaLeiloesViewModel.Buscar.
            var usuarioId = usuario.Id;
            // Page size 1, with the register required to be in this festival, open, not deleted
            // and this user's; only the 80 register meets every condition.
            var (achados, _) = await caixas.ListarTodosAsync(1, 1, q => q
                .Where(c => c.FestaId == festa.Id && c.Fechamento == null && c.DeletedAt == null && c.CreatedBy == usuarioId));
            var caixa = Assert.Single(achados);
            Assert.Equal((aberto.Id, 80m), (caixa.Id, caixa.ValorAbertura));
        }
        finally
        {
            // Cleared again in case an assertion failed while the user was set.
            Program.Usuario = null!;
        }
    }

    [Fact]
    public async Task Contas_em_aberto_do_arrematador_excluem_pagas_excluidas_e_de_outros()
    {
        using var banco = new BancoEmMemoria();
        var festa = NovaFesta();
        var prenda = new Prenda { Id = Guid.NewGuid(), Nome = "Novilha" };
        var (pessoa, outra) = (NovaPessoa("Comprador"), NovaPessoa("Outro"));
        var lote = NovoLote(festa, prenda, leiloada: true);
        var venda = NovaVenda(lote, pessoa, "A", DateTime.Now);
        // The person has overdue, due-today, paid and deleted receivables, all for one sale, and
        // the other person has one more.
        var vencida = NovaConta(pessoa, venda, DateTime.Today.AddDays(-3));
        var aVencer = NovaConta(pessoa, venda, DateTime.Today);
        var paga = NovaConta(pessoa, venda, DateTime.Today);
        paga.DataPgto = DateTime.Now;
        var excluida = NovaConta(pessoa, venda, DateTime.Today);
        excluida.DeletedAt = DateTime.Now;
        // Gravar stores the whole set, the other person's receivable included.
        Gravar(banco, festa, prenda, pessoa, outra, lote, venda, vencida, aVencer, paga, excluida, NovaConta(outra, venda, DateTime.Today));

        // BuscaContasReceber.
        var (contas, _) = await new ContaReceberRepository(banco).ListarTodosAsync(1, 50, q => q.Where(c => c.PessoaId == pessoa.Id && c.DataPgto == null && c.DeletedAt == null));
        // Overdue and due-today both count as open; the repository's order is not asserted, so
        // both sides are sorted by id.
        Assert.Equal(new[] { vencida.Id, aVencer.Id }.OrderBy(i => i), contas.Select(c => c.Id).OrderBy(i => i));
    }
}
