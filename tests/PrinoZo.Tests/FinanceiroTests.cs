/*
 * Tests receivables, payments, the paid list and cash-register closing against a fresh
 * BancoEmMemoria per test. Semear stores one festival, one register and two receivables for the
 * same person. Pagar adds payment history rows in a context of its own. Each test then calls
 * ContaReceberRepository, ContaReceberHistoricoRepository or FestaCaixaRepository with the filters
 * their screens pass, replaying reversals and closings in the same order as the view models. The
 * assertions check balances, pages, totals, filter options and per-register sums, all worked out
 * from the amounts that Semear and Pagar write.
 */
using Microsoft.EntityFrameworkCore;
using PrinoZo.Data.Repositories.Implementations;
using PrinoZo.Models;
using PrinoZo.Tests.Apoio;

namespace PrinoZo.Tests;

/// <summary>
/// Receivables, payments, the paid list and the cash registers, through the repositories and the
/// filters their screens pass.
/// </summary>
public class FinanceiroTests
{
    /// <summary>
    /// The one creator id on every seeded row and payment; the options and paid-list queries filter
    /// by it, so a random id must find nothing.
    /// </summary>
    private static readonly Guid Usuario = Guid.NewGuid();

    /// <summary>A festival with one register and receivables of 100 (Principal) and 40 (Diversos).</summary>
    private static (Festa Festa, FestaCaixa Caixa, ContaReceber Principal, ContaReceber Diversos) Semear(BancoEmMemoria banco)
    {
        // Seeds in a short-lived context that is disposed on return, so the repositories later
        // read from the store and not from these objects.
        using var contexto = banco.CreateDbContext();
        var festa = new Festa { Id = Guid.NewGuid(), Nome = "Festa do Peão", Local = "Parque", ResponsavelPromossoria = "Comissão" };
        var pessoa = new Pessoa { Id = Guid.NewGuid(), Nome = "Maria" };
        // The opening amount of 50 belongs to the register only and never enters the receivable
        // totals below.
        var caixa = new FestaCaixa { Id = Guid.NewGuid(), Festa = festa, ValorAbertura = 50, CreatedBy = Usuario, CreatedAt = DateTime.Now };
        // Builds the chain prenda, separated lot, auction sale, receivable. A Diversos lot is left
        // not auctioned (Leiloada = !diversos), while a main lot is marked as auctioned.
        ContaReceber Conta(string prenda, bool diversos, decimal valor, int minutos)
        {
            var separada = new FestaPrendaSeparada { Id = Guid.NewGuid(), Festa = festa, Lote = "7", Diversos = diversos, Leiloada = !diversos, Prenda = new Prenda { Id = Guid.NewGuid(), Nome = prenda } };
            var leilao = new FestaLeilao { Id = Guid.NewGuid(), Festa = festa, Prenda = separada, Arrematador = pessoa, LoteSufixo = "A", ValorArrematado = valor };
            return new ContaReceber { Id = Guid.NewGuid(), Pessoa = pessoa, FestaLeilao = leilao, Valor = valor, CreatedBy = Usuario, CreatedAt = DateTime.Now.AddMinutes(minutos) };
        }
        // The one-minute gap gives the two receivables distinct creation times; the pending list
        // is expected to return principal first.
        var principal = Conta("Novilha", false, 100, 0);
        var diversos = Conta("Leitão", true, 40, 1);
        // Adding the register and both receivables brings the festival, person, lots, prendas and
        // sales in through their navigations, all in one SaveChanges.
        contexto.AddRange(caixa, principal, diversos);
        contexto.SaveChanges();
        return (festa, caixa, principal, diversos);
    }

    /// <summary>A payment row as ReceberSelecionadas writes it.</summary>
    private static void Pagar(BancoEmMemoria banco, ContaReceber conta, decimal valor, FormaPagamento forma, Guid? caixaId)
    {
        using var contexto = banco.CreateDbContext();
        // Find loads the receivable into this context, so the new history row points at an entity
        // this context already tracks instead of the seeded instance.
        var rastreada = contexto.Set<ContaReceber>().Find(conta.Id)!;
        contexto.Add(new ContaReceberHistorico
        {
            Id = Guid.NewGuid(), ContaReceber = rastreada, Valor = valor, FestaCaixaId = caixaId, CreatedBy = Usuario, CreatedAt = DateTime.Now,
            FormaPgto = new EnumDisplayItem<FormaPagamento>(forma).DisplayName!
        });
        contexto.SaveChanges();
    }

    [Fact]
    public async Task Pendentes_trazem_saldo_dados_resumo_e_opcoes_apos_pagamento_parcial()
    {
        using var banco = new BancoEmMemoria();
        var (festa, caixa, principal, diversos) = Semear(banco);
        // Pays 30 of principal's 100 by Pix into the register.
        Pagar(banco, principal, 30, FormaPagamento.Pix, caixa.Id);
        var repositorio = new ContaReceberRepository(banco);

        var pagina = await repositorio.ListarPendentesComSaldoAsync(new ContaReceberFiltro(), 1, 50);

        Assert.Equal([principal.Id, diversos.Id], pagina.Select(p => p.Conta.Id));
        var item = pagina[0];
        // Pago is the sum of the receivable's payment rows: here the single 30.
        Assert.Equal(30, item.Pago);
        Assert.Equal("Maria", item.Conta.Pessoa.Nome);
        Assert.Equal("Festa do Peão", item.Conta.FestaLeilao.Festa.Nome);
        Assert.Equal("Novilha", item.Conta.FestaLeilao.Prenda.Prenda.Nome);
        Assert.Equal("7", item.Conta.FestaLeilao.Prenda.Lote);
        // Estornar refuses a receivable whose Historico has payments.
        Assert.Single(item.Conta.Historico!);

        var resumo = await repositorio.ObterResumoPendentesAsync(new ContaReceberFiltro());
        // Two pending receivables, and the total is their balances, not their face values: (100 −
        // 30) + 40 = 110.
        Assert.Equal(new ContaReceberResumo(2, 110), resumo);
        var soDiversos = await repositorio.ObterResumoPendentesAsync(new ContaReceberFiltro { FestaId = festa.Id, Diversos = true });
        // Festival plus Diversos = true narrows the result to the 40 receivable alone.
        Assert.Equal(new ContaReceberResumo(1, 40), soDiversos);

        // Options are per creator, and each pairs a person and festival with one type, so Maria
        // appears twice, differing only in Diversos; sorted here because the repository's order is
        // not asserted.
        var opcoes = await repositorio.ListarOpcoesPendentesAsync(Usuario);
        Assert.Equal(
            [new ContaReceberOpcao(principal.PessoaId, "Maria", festa.Id, "Festa do Peão", false), new ContaReceberOpcao(principal.PessoaId, "Maria", festa.Id, "Festa do Peão", true)],
            opcoes.OrderBy(o => o.Diversos));
        // An unknown creator id yields no options.
        Assert.Empty(await repositorio.ListarOpcoesPendentesAsync(Guid.NewGuid()));
    }

    [Fact]
    public async Task Desconto_gravado_muda_o_saldo()
    {
        using var banco = new BancoEmMemoria();
        Semear(banco);
        var repositorio = new ContaReceberRepository(banco);
        // With no payments the first pending item is principal, with a face value of 100.
        var conta = (await repositorio.ListarPendentesComSaldoAsync(new ContaReceberFiltro(), 1, 50))[0].Conta;

        conta.Desconto = 15;
        conta.Acrescimo = 5;
        // AtualizarAsync must persist Desconto and Acrescimo, which the re-read below checks.
        await repositorio.AtualizarAsync(conta);

        var relida = (await repositorio.ListarPendentesComSaldoAsync(new ContaReceberFiltro(), 1, 50))[0].Conta;
        Assert.Equal((15m, 5m), (relida.Desconto, relida.Acrescimo));
        // The balance applies both adjustments: (100 − 15 + 5) + 40 = 130.
        Assert.Equal(130, (await repositorio.ObterResumoPendentesAsync(new ContaReceberFiltro())).TotalReceber);
    }

    [Fact]
    public async Task Estorno_da_conta_remove_venda_e_devolve_o_lote_ao_leilao()
    {
        using var banco = new BancoEmMemoria();
        var (festa, _, _, _) = Semear(banco);
        var repositorio = new ContaReceberRepository(banco);
        var separadas = new FestaPrendaSeparadaRepository(banco);
        // Diversos = false picks principal, the receivable whose lot is cattle.
        var conta = (await repositorio.ListarPendentesComSaldoAsync(new ContaReceberFiltro { Diversos = false }, 1, 50))[0].Conta;
        // Principal's lot is already auctioned, and the Diversos lot, though not auctioned, is not
        // counted as cattle, so nothing is pending yet.
        Assert.Equal(0, await separadas.ObterQuantidadeGadoPendenteAsync(festa.Id));

        // As ContasReceberViewModel.Estornar does.
        var prenda = conta.FestaLeilao.Prenda;
        // Returns the lot to the auction first, then removes the sale, then removes the
        // receivable.
        prenda.Leiloada = false;
        await separadas.AtualizarAsync(prenda);
        await new FestaLeilaoRepository(banco).RemoverAsync(conta.FestaLeilaoId);
        await repositorio.RemoverAsync(conta.Id);

        // The returned lot now counts as pending cattle: 0 becomes 1.
        Assert.Equal(1, await separadas.ObterQuantidadeGadoPendenteAsync(festa.Id));
        // Only the Diversos receivable is still pending.
        Assert.Single(await repositorio.ListarPendentesComSaldoAsync(new ContaReceberFiltro(), 1, 50));
        using var contexto = banco.CreateDbContext();
        // Removing the sale keeps its row and sets DeletedAt.
        Assert.NotNull(contexto.Set<FestaLeilao>().Find(conta.FestaLeilaoId)!.DeletedAt);
    }

    [Fact]
    public async Task Lista_de_pagas_pagina_e_deixa_fora_o_pagamento_estornado()
    {
        using var banco = new BancoEmMemoria();
        var (festa, _, principal, diversos) = Semear(banco);
        // Principal is fully paid in two rows, 60 + 40 = 100, and the Diversos receivable by one
        // row of 40.
        Pagar(banco, principal, 60, FormaPagamento.Dinheiro, null);
        Pagar(banco, principal, 40, FormaPagamento.Cheque, null);
        Pagar(banco, diversos, 40, FormaPagamento.Pix, null);
        var historico = new ContaReceberHistoricoRepository(banco);
        // The filter ContasPagasViewModel passes for a non-admin with festival and type chosen.
        Func<IQueryable<ContaReceberHistorico>, IQueryable<ContaReceberHistorico>> filtro = q => q
            .Where(e => e.CreatedBy == Usuario)
            .Where(e => e.ContaReceber.FestaLeilao.FestaId == festa.Id)
            .Where(e => e.ContaReceber.FestaLeilao.Prenda.Diversos == false);

        // Maria appears once although she has three payments.
        Assert.Equal([new OpcaoFiltro(principal.PessoaId, "Maria")], await historico.ListarPessoasComPagamentosAsync(Usuario));
        // null returns the festival, while an unknown user id returns none.
        Assert.Equal([new OpcaoFiltro(festa.Id, "Festa do Peão")], await historico.ListarFestasComPagamentosAsync(null));
        Assert.Empty(await historico.ListarFestasComPagamentosAsync(Guid.NewGuid()));

        // Page 2 of size 1 holds the second of the two principal payments the filter keeps; two
        // rows at one per page give 2 pages.
        var (pagina2, paginas) = await historico.ListarTodosAsync(2, 1, filtro);
        Assert.Equal(2, paginas);
        var pagamento = Assert.Single(pagina2);
        Assert.Equal("Novilha", pagamento.ContaReceber.FestaLeilao.Prenda.Prenda.Nome);
        Assert.Equal(("Maria", "Festa do Peão"), (pagamento.ContaReceber.Pessoa.Nome, pagamento.ContaReceber.FestaLeilao.Festa.Nome));

        // As EstornarPagamento does, on a receivable that was fully paid.
        var contas = new ContaReceberRepository(banco);
        var conta = pagamento.ContaReceber;
        // Marks the receivable paid, then removes the payment row, then clears DataPgto to reopen
        // it; while paid it must be missing from the pending list.
        conta.DataPgto = DateTime.Now;
        await contas.AtualizarAsync(conta);
        Assert.DoesNotContain(await contas.ListarPendentesComSaldoAsync(new ContaReceberFiltro(), 1, 50), c => c.Conta.Id == conta.Id);
        await historico.RemoverAsync(pagamento.Id);
        conta.DataPgto = null;
        await contas.AtualizarAsync(conta);

        // Removing the payment leaves one row under the same filter.
        var restante = Assert.Single((await historico.ListarTodosAsync(1, 50, filtro)).Itens);
        Assert.NotEqual(pagamento.Id, restante.Id);
        var reaberta = Assert.Single(await contas.ListarPendentesComSaldoAsync(new ContaReceberFiltro { Diversos = false }, 1, 50));
        // Pago 40 means the payment removed from page 2 was the 60 one: 60 + 40 − 60 = 40.
        Assert.Equal((conta.Id, 40m), (reaberta.Conta.Id, reaberta.Pago));
    }

    [Fact]
    public async Task Fechamento_do_caixa_soma_por_forma_so_os_pagamentos_dele()
    {
        using var banco = new BancoEmMemoria();
        var (festa, caixa, principal, diversos) = Semear(banco);
        // Card payments of 30 and 20 and a cash payment of 40 go into the register; a further 50
        // in cash is recorded with no register.
        Pagar(banco, principal, 30, FormaPagamento.CartaoCredito, caixa.Id);
        Pagar(banco, principal, 20, FormaPagamento.CartaoCredito, caixa.Id);
        Pagar(banco, diversos, 40, FormaPagamento.Dinheiro, caixa.Id);
        Pagar(banco, principal, 50, FormaPagamento.Dinheiro, null);
        var historico = new ContaReceberHistoricoRepository(banco);
        var caixas = new FestaCaixaRepository(banco);

        // ListaCaixaViewModel's list and closing.
        var (lista, _) = await caixas.ListarTodosAsync(1, 50, q => q
            .Include(c => c.Festa)
            .Where(c => c.DeletedAt == null && c.CreatedBy == Usuario)
            .OrderByDescending(c => c.CreatedAt));
        // Only the one register created by Usuario is listed, with its festival included.
        var listado = Assert.Single(lista);
        Assert.Equal("Festa do Peão", listado.Festa.Nome);
        // Closing is only setting Fechamento and saving; BuscarPorIdAsync must read the value
        // back.
        listado.Fechamento = DateTime.Now;
        await caixas.AtualizarAsync(listado);
        Assert.NotNull((await caixas.BuscarPorIdAsync(caixa.Id)).Fechamento);

        var resumo = await historico.ObterResumoPorCaixaAsync(caixa.Id);
        // Per-payment-method totals for this register only: card 30 + 20 = 50 and cash 40; the 50
        // with no register is left out.
        Assert.Equal([new ResumoPagamentoCaixa("Cartão de Crédito", 50), new ResumoPagamentoCaixa("Dinheiro", 40)], resumo);
    }
}
