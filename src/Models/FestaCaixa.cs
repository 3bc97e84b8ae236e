namespace PrinoZo.Models
{
    public class FestaCaixa
    {
        public Guid Id { get; set; }
        public Guid FestaId { get; set; }
        /// <summary>
        /// Opening amount placed in the register when it starts.
        /// </summary>
        public decimal ValorAbertura { get; set; }
        /// <summary>
        /// Null while the register is still open; set when it is closed.
        /// </summary>
        public DateTime? Fechamento { get; set; }
         // Campos de controle do registro
        public Guid CreatedBy { get; set; }                 // Usuário que registrou
        public DateTime CreatedAt { get; set; }             // Data do registro
        public DateTime? UpdatedAt { get; set; }            // Data da última alteração
        public DateTime? DeletedAt { get; set; }            // Data de exclusão
        
        // Navegação
        public required Festa Festa { get; set; }
    }
}
