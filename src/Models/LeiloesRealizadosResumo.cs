/*
 * Groups a record count with an overall total and two partial totals.
 */
namespace PrinoZo.Models;

public sealed record LeiloesRealizadosResumo(
    int TotalRegistros,
    decimal Total,
    decimal TotalPrincipal,
    decimal TotalDiversos);
