namespace PrinoZo.Models
{
    public class Festa
    {
        public Guid Id { get; set; }
        
        // Dados da Festa
        public required string Nome { get; set; }
        public required string Local { get; set; }
        public string? Cidade { get; set; }
        /// <summary>
        /// Raw image bytes; null when the festival has no logo.
        /// </summary>
        public byte[]? Logotipo { get; set; }

        // Período
        public DateTime DataInicio { get; set; }
        public DateTime DataTermino { get; set; }
        /// <summary>
        /// Due date applied to the promissory notes issued for this festival's purchases.
        /// </summary>
        public DateTime VencimentoPromossoria { get; set; }
        public required string ResponsavelPromossoria { get; set; }

        // Campos de auditoria
        public Guid CreatedBy { get; set; }      // Usuário que registrou a festa
        public DateTime CreatedAt { get; set; }  // Data e hora do cadastro
        public DateTime? UpdatedAt { get; set; } // Data/Hora da última alteração nos dados da festa
        /// <summary>
        /// A set DeletedAt hides the festival logically without removing its related records.
        /// </summary>
        public DateTime? DeletedAt { get; set; } // Exclusão lógica

        // Navegação
        public ICollection<FestaPrendaSeparada>? PrendasSeparadas { get; set; }
        public ICollection<FestaLeilao>? Leiloes { get; set; }
        public ICollection<EntregaGado>? EntregaGado { get; set; }
        public ICollection<FestaCaixa>? Caixas { get; set; }
    }
}
