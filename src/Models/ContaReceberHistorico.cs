namespace PrinoZo.Models
{
    /// <summary>
    /// One payment recorded against a receivable; several rows may exist for the same receivable,
    /// building its paid total.
    /// </summary>
    public class ContaReceberHistorico
    {
        // Identificação do registro
        public Guid Id { get; set; }

        // Relacionamento com a conta a receber
        public Guid ContaReceberId { get; set; }

        // Caixa da festa (se existir para o lote)
        public Guid? FestaCaixaId { get; set; }

        // Informações do pagamento
        public required decimal Valor { get; set; }         // Valor pago
        /// <summary>
        /// Stored as free text, so reports group by the exact string written here.
        /// </summary>
        public required string FormaPgto { get; set; }      // Forma de pagamento
        // Campos de controle do registro
        public Guid CreatedBy { get; set; }                 // Usuário que registrou
        public DateTime CreatedAt { get; set; }             // Data do registro
        public DateTime? UpdatedAt { get; set; }            // Data da última alteração
        /// <summary>
        /// A set DeletedAt marks the payment as logically removed while the row remains.
        /// </summary>
        public DateTime? DeletedAt { get; set; }            // Data de exclusão
        
        // Navegação
        public required ContaReceber ContaReceber { get; set; }
        /// <summary>
        /// Null when the festival had no cash register for the lot at payment time.
        /// </summary>
        public FestaCaixa? FestaCaixa { get; set; }
    }
}
