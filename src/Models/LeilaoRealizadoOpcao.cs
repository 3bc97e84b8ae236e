/*
 * Immutable record joining a festa, a prenda and its arrematador, with nullable TipoPrenda and
 * Lote.
 */
namespace PrinoZo.Models;

public sealed record LeilaoRealizadoOpcao(
    Guid FestaId,
    string FestaNome,
    Guid PrendaId,
    string PrendaNome,
    TipoPrenda? TipoPrenda,
    bool LeilaoPrincipal,
    Guid ArrematadorId,
    string ArrematadorNome,
    string? Lote
);
