/*
 * Carries a person and a festa, each by id and name, plus the Diversos flag.
 */
namespace PrinoZo.Models;

public sealed record ContaReceberOpcao(
    Guid PessoaId,
    string PessoaNome,
    Guid FestaId,
    string FestaNome,
    bool Diversos);
