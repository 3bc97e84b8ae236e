/*
 * Immutable record pairing a Guid Id with a Nome string, compared by value.
 */
namespace PrinoZo.Models;

public sealed record OpcaoFiltro(Guid Id, string Nome);
