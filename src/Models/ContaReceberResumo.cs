/*
 * Summarises receivables as a record count and a total amount to receive.
 */
namespace PrinoZo.Models;

public sealed record ContaReceberResumo(int TotalRegistros, decimal TotalReceber);
