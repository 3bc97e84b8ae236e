using PrinoZo.Models;

namespace PrinoZo.Views.LeiloesRealizados;

/// <summary>
/// An Id and display name pair used as a filter option; prizes carry their kind.
/// </summary>
public sealed record OpcaoFiltroLeilao(
    Guid Id,
    string Nome,
    TipoPrenda? Tipo = null);
