/*
 * Drives the auctions-done report and the cattle-delivery screen against a fresh BancoEmMemoria
 * per test. SemearAsync writes one shared data set and returns the objects the assertions need in
 * Dados. Marco builds the March 2026 filter that the list, count, totals, options and report-row
 * calls take. The delivery test lists a festival's main lots, saves deliveries in batches through
 * EntregaGadoRepository.SalvarLoteAsync, and lists again to see them attached. Every expected
 * figure is worked from that one seed, so changing an amount or date in SemearAsync changes
 * several assertions.
 */
using Microsoft.EntityFrameworkCore;
using PrinoZo.Data.Repositories.Implementations;
using PrinoZo.Models;
using PrinoZo.Tests.Apoio;

namespace PrinoZo.Tests;

/// <summary>
/// The report screens through their repositories: auctions done (list, totals, filter options,
/// report rows, reprint record) and cattle delivery (list and batch save).
/// </summary>
public class RelatoriosTests
{
    /// <summary>
    /// The creator id stamped on every seeded sale and on each new delivery.
    /// </summary>
    private static readonly Guid Usuario = Guid.NewGuid();

    /// <summary>
    /// The seeded objects whose ids and names the assertions compare against.
    /// </summary>
    private sealed record Dados(Festa Festa, Pessoa Joao, Pessoa Maria, Pessoa Pedro, Prenda Boi, FestaLeilao Gado, FestaLeilao Bolo, FestaLeilao Anterior);

    /// <summary>
    /// March 2026 holds a main lot (Boi, João, donated to Pedro; 1000 + 50 − 100, then a later
    /// receivable that must be ignored; payments 300 Pix and 200 Dinheiro, plus a deleted one) and a
    /// Diversos lot (Bolo, Maria, 80) on the last evening. February holds another main lot of Maria,
    /// and a re-auctioned one that delivery leaves out.
    /// </summary>
    private static async Task<Dados> SemearAsync(BancoEmMemoria banco)
    {
        using var contexto = banco.CreateDbContext();
        Pessoa NovaPessoa(string nome) => new() { Id = Guid.NewGuid(), Nome = nome, CreatedAt = DateTime.Now };
        var joao = NovaPessoa("João");
        var maria = NovaPessoa("Maria");
        var pedro = NovaPessoa("Pedro");
        // João's phone, which the reprint test expects back with the bidder.
        joao.Telefones = [new PessoaTelefone { Id = Guid.NewGuid(), Telefone = "(44) 99999-0000", Pessoa = joao }];
        var festa = new Festa { Id = Guid.NewGuid(), Nome = "Festa do Peão", Local = "Parque", Cidade = "Maringá", ResponsavelPromossoria = "Paróquia" };
        // The prenda type comes back in the filter options, so each prenda gets an explicit Tipo.
        var boi = new Prenda { Id = Guid.NewGuid(), Nome = "Boi", Tipo = TipoPrenda.Principal };
        var bolo = new Prenda { Id = Guid.NewGuid(), Nome = "Bolo", Tipo = TipoPrenda.Diversos };
        FestaPrendaSeparada Separar(Prenda prenda, string lote) => new() { Id = Guid.NewGuid(), Festa = festa, Prenda = prenda, Lote = lote };
        // Only CreatedAt carries a date here, so it is what places each sale inside or outside
        // March; LeilaoPrincipal is set directly and not taken from the lot.
        FestaLeilao Leilao(FestaPrendaSeparada prenda, Pessoa arrematador, int sequencia, bool principal, DateTime criado) => new()
        {
            Id = Guid.NewGuid(), Festa = festa, Prenda = prenda, Arrematador = arrematador, LoteSufixo = "A",
            Sequencia = sequencia, LeilaoPrincipal = principal, CreatedAt = criado, CreatedBy = Usuario
        };
        ContaReceber Conta(FestaLeilao leilao, decimal valor, DateTime criada) => new()
        {
            Id = Guid.NewGuid(), FestaLeilao = leilao, Pessoa = leilao.Arrematador, Valor = valor, CreatedAt = criada
        };

        // Main lot "12" for João, sequence 1, on 10 March.
        var gado = Leilao(Separar(boi, "12"), joao, 1, true, new DateTime(2026, 3, 10, 9, 0, 0));
        gado.DoadoPara = pedro;
        // Bolo is sold at 22:00 on 31 March; the filter's exclusive end of 1 April keeps that last
        // evening inside the period.
        var bolo1 = Leilao(Separar(bolo, "3"), maria, 2, false, new DateTime(2026, 3, 31, 22, 0, 0));
        var anterior = Leilao(Separar(boi, "7"), maria, 1, true, new DateTime(2026, 2, 20));
        var releiloado = Leilao(Separar(boi, "8"), joao, 2, true, new DateTime(2026, 2, 21));
        // Marked re-auctioned, so the delivery list must leave it out.
        releiloado.Releiloada = true;

        var contaGado = Conta(gado, 1000, gado.CreatedAt);
        contaGado.Acrescimo = 50;
        // Net value 1000 + 50 − 100 = 950.
        contaGado.Desconto = 100;
        // All payments belong to contaGado; none are for Bolo.
        ContaReceberHistorico Pagamento(decimal valor, string forma) => new() { Id = Guid.NewGuid(), ContaReceber = contaGado, Valor = valor, FormaPgto = forma };
        var estornado = Pagamento(999, "Cheque");
        // Deleted, so its 999 must not appear in the report rows.
        estornado.DeletedAt = DateTime.Now;
        // The second receivable of 5000 for gado is created an hour later; the 950 asserted below
        // shows the earlier one's figures are used.
        contexto.AddRange(
            contaGado, Conta(gado, 5000, gado.CreatedAt.AddHours(1)), Conta(bolo1, 80, bolo1.CreatedAt),
            Conta(anterior, 700, anterior.CreatedAt), Conta(releiloado, 600, releiloado.CreatedAt),
            Pagamento(300, "Pix"), Pagamento(200, "Dinheiro"), estornado);
        await contexto.SaveChangesAsync();
        return new Dados(festa, joao, maria, pedro, boi, gado, bolo1, anterior);
    }

    /// <summary>The filter as LeiloesRealizadosViewModel.CriarFiltro makes it for 01/03/2026 to 31/03/2026.</summary>
    private static LeilaoRealizadoFiltro Marco(bool? principal = null, Guid? arrematador = null, Guid? festa = null, OrdemLeiloes ordem = OrdemLeiloes.Sequência) => new()
    {
        DataInicio = new DateTime(2026, 3, 1),
        DataFimExclusiva = new DateTime(2026, 3, 31).AddDays(1),
        LeilaoPrincipal = principal,
        ArrematadorId = arrematador,
        FestaId = festa,
        Ordem = ordem
    };

    [Fact]
    public async Task Leiloes_realizados_no_periodo_com_filtro_e_pagina()
    {
        using var banco = new BancoEmMemoria();
        var dados = await SemearAsync(banco);
        var repositorio = new FestaLeilaoRepository(banco);

        // The February sales fall outside the period, leaving Gado (sequence 1) and then Bolo
        // (sequence 2) in sequence order.
        var pagina = await repositorio.ListarRealizadosAsync(Marco(), 1, 50, false);
        Assert.Equal([dados.Gado.Id, dados.Bolo.Id], pagina.Itens.Select(i => i.Id));
        var gado = pagina.Itens[0];
        // The row carries the net value, 1000 + 50 − 100 = 950, with the prenda name, lot number
        // and recipient's name.
        Assert.Equal((950m, "Boi", "12", "Pedro"), (gado.ValorLiquido, gado.PrendaNome, gado.Lote, gado.DoadoParaNome));
        Assert.Equal(2, await repositorio.ContarRealizadosAsync(Marco()));

        // The Maria filter drops Gado, and her February sale is outside the period.
        var daMaria = await repositorio.ListarRealizadosAsync(Marco(arrematador: dados.Maria.Id, ordem: OrdemLeiloes.Arrematador), 1, 50, false);
        Assert.Equal([dados.Bolo.Id], daMaria.Itens.Select(i => i.Id));
        // Page 2 of size 1 holds the second row by sequence, Bolo.
        var segunda = await repositorio.ListarRealizadosAsync(Marco(), 2, 1, false);
        Assert.Equal([dados.Bolo.Id], segunda.Itens.Select(i => i.Id));
    }

    /// <summary>
    /// With no type filter the total is 950 + 80 = 1030. The last two values split that total
    /// between main and Diversos, with 0 on the side the filter excludes.
    /// </summary>
    [Theory]
    [InlineData(null, 2, 1030)]
    [InlineData(true, 1, 950)]
    [InlineData(false, 1, 80)]
    public async Task Totais_separam_principal_e_diversos(bool? principal, int registros, decimal total)
    {
        using var banco = new BancoEmMemoria();
        await SemearAsync(banco);

        var resumo = await new FestaLeilaoRepository(banco).ObterResumoRealizadosAsync(Marco(principal));

        Assert.Equal(new LeiloesRealizadosResumo(registros, total, principal == false ? 0 : 950, principal == true ? 0 : 80), resumo);
    }

    [Fact]
    public async Task Opcoes_de_filtro_cobrem_o_periodo_sem_as_selecoes()
    {
        using var banco = new BancoEmMemoria();
        var dados = await SemearAsync(banco);

        // The filter selects the main type and João, yet the options below still include Maria's
        // Diversos lot.
        var opcoes = await new FestaLeilaoRepository(banco).ListarOpcoesRealizadosAsync(Marco(principal: true, arrematador: dados.Joao.Id));

        // The one main option has João and lot "12"; Maria's February main lot is absent, so the
        // period still applies.
        Assert.Equal(
            [new LeilaoRealizadoOpcao(dados.Festa.Id, "Festa do Peão", dados.Boi.Id, "Boi", TipoPrenda.Principal, true, dados.Joao.Id, "João", "12")],
            opcoes.Where(o => o.LeilaoPrincipal));
        Assert.Equal(["Bolo"], opcoes.Where(o => !o.LeilaoPrincipal).Select(o => o.PrendaNome));
    }

    [Fact]
    public async Task Linhas_do_relatorio_trazem_os_pagamentos_validos()
    {
        using var banco = new BancoEmMemoria();
        var dados = await SemearAsync(banco);

        // Only the festival is added to the March filter, so both March sales come back.
        var itens = await new FestaLeilaoRepository(banco).ListarRealizadosParaRelatorioAsync(Marco(festa: dados.Festa.Id));

        Assert.Equal([dados.Gado.Id, dados.Bolo.Id], itens.Select(i => i.Id));
        // Gado's valid payments are 300 Pix and 200 Dinheiro, without the deleted 999; sorted here
        // because the row order is not asserted.
        Assert.Equal([new LeilaoPagamentoResumo(300, "Pix"), new LeilaoPagamentoResumo(200, "Dinheiro")], itens[0].Pagamentos.OrderByDescending(p => p.Valor));
        // Bolo's receivable has no payments.
        Assert.Empty(itens[1].Pagamentos);
    }

    [Fact]
    public async Task Reimpressao_le_o_registro_completo()
    {
        using var banco = new BancoEmMemoria();
        var dados = await SemearAsync(banco);

        // Must load the festival, lot and prenda, the bidder with phones, and the recipient in one
        // call.
        var leilao = await new FestaLeilaoRepository(banco).BuscarCompletoParaReimpressaoAsync(dados.Gado.Id);

        Assert.NotNull(leilao);
        Assert.Equal(("Festa do Peão", "Boi", "12", "João", "Pedro"), (leilao.Festa.Nome, leilao.Prenda.Prenda.Nome, leilao.Prenda.Lote, leilao.Arrematador.Nome, leilao.DoadoPara!.Nome));
        Assert.Equal("(44) 99999-0000", Assert.Single(leilao.Arrematador.Telefones).Telefone);
    }

    /// <summary>
    /// As EntregaGadoViewModel does: list the festival's main lots, save a new delivery, load again,
    /// then save the existing one changed and a new one in one batch.
    /// </summary>
    [Fact]
    public async Task Entrega_de_gado_lista_os_lotes_principais_e_salva_novas_e_existentes()
    {
        using var banco = new BancoEmMemoria();
        var dados = await SemearAsync(banco);
        var leiloes = new FestaLeilaoRepository(banco);
        var entregas = new EntregaGadoRepository(banco);
        // The festival read once here is reused as the navigation of every new delivery.
        var festaEscolhida = (await new FestaRepository(banco).BuscarPorIdAsync(dados.Festa.Id))!;

        // A new delivery for one listed sale, addressed to its bidder, with ids and navigations
        // set.
        EntregaGado Nova(FestaLeilao item, string endereco) => new()
        {
            Id = Guid.NewGuid(), FestaId = festaEscolhida.Id, FestaLeilaoId = item.Id, PessoaId = item.Arrematador.Id,
            Endereco = endereco, CreatedBy = Usuario, CreatedAt = DateTime.Now,
            Festa = festaEscolhida, Pessoa = item.Arrematador, FestaLeilao = item
        };

        // Only main lots, in any period: Gado and the February Anterior in that order; Bolo
        // (Diversos) and the re-auctioned lot are left out.
        var lista = (await leiloes.ListarParaEntregaGadoAsync(dados.Festa.Id, null)).Itens.ToList();
        Assert.Equal([dados.Gado.Id, dados.Anterior.Id], lista.Select(l => l.Id));
        Assert.Equal("Pedro", lista[0].DoadoPara!.Nome);
        // The first batch has one new delivery and no existing ones.
        await entregas.SalvarLoteAsync([Nova(lista[0], "Sítio Boa Vista")], []);

        lista = (await leiloes.ListarParaEntregaGadoAsync(dados.Festa.Id, null)).Itens.ToList();
        // The saved delivery comes back attached to its sale in EntregasGado.
        var existente = Assert.Single(lista[0].EntregasGado!);
        existente.Endereco = "Fazenda Santa Rita";
        // The existing delivery is handed back with its navigations pointing at the objects just
        // listed.
        existente.Festa = festaEscolhida;
        existente.Pessoa = lista[0].Arrematador;
        existente.FestaLeilao = lista[0];
        // The second batch adds a delivery for Anterior and updates the existing one together.
        await entregas.SalvarLoteAsync([Nova(lista[1], "Chácara Maria")], [existente]);

        lista = (await leiloes.ListarParaEntregaGadoAsync(dados.Festa.Id, null)).Itens.ToList();
        // Each lot has exactly one delivery: the first was updated in place, not duplicated.
        Assert.Equal(["Fazenda Santa Rita", "Chácara Maria"], lista.Select(l => Assert.Single(l.EntregasGado!).Endereco));
        // An unknown id as the second argument gives an empty list.
        Assert.Empty((await leiloes.ListarParaEntregaGadoAsync(dados.Festa.Id, Guid.NewGuid())).Itens);
    }
}
