/*
 * Holds the amount of one payment and its payment method as text.
 */
namespace PrinoZo.Models;

public sealed record LeilaoPagamentoResumo(decimal Valor, string FormaPgto);
