/*
 * Describes one auction lot and its receivable, with names for display, ids, amounts, dates and
 * the payments made.
 */
namespace PrinoZo.Models;

public sealed class LeilaoRealizadoItem
{
    public Guid Id { get; init; }
    public Guid ContaId { get; init; }
    /// <summary>
    /// Text properties start as empty strings, so an unset name is not null.
    /// </summary>
    public string FestaNome { get; init; } = string.Empty;
    public string ArrematadorNome { get; init; } = string.Empty;
    public string? DoadoParaNome { get; init; }
    public string PrendaNome { get; init; } = string.Empty;
    public int Sequencia { get; init; }
    public string Lote { get; init; } = string.Empty;
    public Guid FestaId { get; init; }
    public Guid PrendaId { get; init; }
    public Guid ArrematadorId { get; init; }
    public string LoteSufixo { get; init; } = string.Empty;
    public bool LeilaoPrincipal { get; init; }
    public decimal Valor { get; init; }
    public decimal Desconto { get; init; }
    public decimal Acrescimo { get; init; }
    /// <summary>
    /// Computed on each read and never stored; for example, Valor 100 with Acrescimo 10 and
    /// Desconto 5 gives 105.
    /// </summary>
    public decimal ValorLiquido => Valor + Acrescimo - Desconto;
    public DateTime Vencimento { get; init; }
    public DateTime? DataPgto { get; init; }
    /// <summary>
    /// Unlike the other properties this one has a setter, so payments can be attached after
    /// construction, and it starts as an empty array.
    /// </summary>
    public IReadOnlyList<LeilaoPagamentoResumo> Pagamentos { get; set; } = Array.Empty<LeilaoPagamentoResumo>();
}
