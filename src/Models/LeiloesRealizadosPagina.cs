/*
 * Holds a list of auction items together with a record count and totals, with separate totals for
 * principal and diversos.
 */
namespace PrinoZo.Models;

public sealed class LeiloesRealizadosPagina
{
    /// <summary>
    /// Starts as an empty array, so an unset list is not null.
    /// </summary>
    public IReadOnlyList<LeilaoRealizadoItem> Itens { get; init; } = Array.Empty<LeilaoRealizadoItem>();
    public bool ResumoCalculado { get; init; }
    public int TotalRegistros { get; init; }
    public decimal Total { get; init; }
    public decimal TotalPrincipal { get; init; }
    public decimal TotalDiversos { get; init; }
}
