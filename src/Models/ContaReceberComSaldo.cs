/*
 * Pairs a receivable with the amount already paid against it.
 */
namespace PrinoZo.Models;

public sealed record ContaReceberComSaldo(ContaReceber Conta, decimal Pago);
