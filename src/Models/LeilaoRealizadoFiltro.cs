/*
 * Collects the criteria for listing auctions held: a date range, optional ids, a lot, a principal
 * flag and a sort order.
 */
namespace PrinoZo.Models;

public sealed class LeilaoRealizadoFiltro
{
    public DateTime DataInicio { get; init; }
    public DateTime DataFimExclusiva { get; init; }
    public Guid? CriadoPor { get; init; }
    public Guid? FestaId { get; init; }
    public Guid? PrendaId { get; init; }
    public Guid? ArrematadorId { get; init; }
    public string? Lote { get; init; }
    public bool? LeilaoPrincipal { get; init; }
    /// <summary>
    /// Set to Sequência when an object initializer does not assign it.
    /// </summary>
    public OrdemLeiloes Ordem { get; init; } = OrdemLeiloes.Sequência;
}
