/*
 * Immutable record pairing a FormaPagamento string with a decimal Total.
 */
namespace PrinoZo.Models;

public sealed record ResumoPagamentoCaixa(string FormaPagamento, decimal Total);
