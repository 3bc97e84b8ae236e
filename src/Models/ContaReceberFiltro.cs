/*
 * Holds optional criteria for selecting receivables, and each property is nullable so any of them
 * can be left unset.
 */
namespace PrinoZo.Models;

public sealed class ContaReceberFiltro
{
    public Guid? CriadoPor { get; init; }
    public Guid? PessoaId { get; init; }
    public Guid? FestaId { get; init; }
    public bool? Diversos { get; init; }
}
