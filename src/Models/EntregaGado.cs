using System;

namespace PrinoZo.Models;

/// <summary>
/// Representa o registro de entrega de gado de um leilão específico na tabela EntregaGado.
/// </summary>
public class EntregaGado
{
    /// <summary>
    /// Links one delivery to the festival, the receiving person and the auctioned lot it fulfils.
    /// </summary>
    public Guid Id { get; set; }
    public Guid FestaId { get; set; }
    public Guid PessoaId { get; set; }
    public Guid FestaLeilaoId { get; set; }
    /// <summary>
    /// Both text fields are optional and may be left null.
    /// </summary>
    public string? Endereco { get; set; } 
    public string? Observacoes { get; set; } 
    public Guid CreatedBy { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    /// <summary>
    /// Non-null DeletedAt marks a logical deletion; the row is kept.
    /// </summary>
    public DateTime? DeletedAt { get; set; }
    
    // Propriedades de navegação
    public required Festa Festa { get; set; }             
    public required Pessoa Pessoa { get; set; }             
    public required FestaLeilao FestaLeilao { get; set; }
}
