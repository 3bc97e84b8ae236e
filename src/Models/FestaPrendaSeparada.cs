using System;
using System.Collections.Generic;

namespace PrinoZo.Models
{
    public class FestaPrendaSeparada
    {
        public Guid Id { get; set; }
        public Guid FestaId { get; set; }
        public Guid PrendaId { get; set; }
        
        /// <summary>
        /// Optional lot label; distinct from the per-sale suffix on the auction record.
        /// </summary>
        public string? Lote { get; set; }
        public bool Diversos { get; set; }
        /// <summary>
        /// Starts false and should turn true once the prize has been auctioned.
        /// </summary>
        public bool Leiloada { get; set; } = false;
        /// <summary>
        /// Null when no paused value has been recorded for this prize.
        /// </summary>
        public decimal? ValorPausado { get; set; }
        // Campos de controle do registro
        public Guid CreatedBy { get; set; }                 // Usuário que registrou
        public DateTime CreatedAt { get; set; }             // Data do registro
        public DateTime? UpdatedAt { get; set; }            // Data da última alteração
        public DateTime? DeletedAt { get; set; }            // Data de exclusão

        // Navegação
        public required Festa Festa { get; set; }
        public required Prenda Prenda { get; set; }
        public ICollection<FestaLeilao>? FestaLeilaos { get; set; }
    }
}
