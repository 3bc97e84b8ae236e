using System;
using System.Collections.Generic;

namespace PrinoZo.Models
{
    public class FestaLeilao
    {
        public Guid Id { get; set; }
        public Guid FestaId { get; set; }
        /// <summary>
        /// References the prize as set aside for this festival, not the prize itself.
        /// </summary>
        public Guid PrendaSeparadaId { get; set; }
        public Guid ArrematadorId { get; set; }
        
        // Dados do Lote
        public decimal ValorArrematado { get; set; }     // Valor total arrematado
        public required string LoteSufixo { get; set; }  // O “/1”, “/2”...
        public string? Destino { get; set; }             // "FORA", "PR", etc.
        public string? Descricao { get; set; }           // Detalhes extra, se houver
        /// <summary>
        /// Set only when the lot was donated on to another person.
        /// </summary>
        public Guid? DoacaoPessoaId { get; set; }        // Se foi doado, para quem?
        /// <summary>
        /// True when the lot went back to auction after this sale.
        /// </summary>
        public bool Releiloada { get; set; }             // Se foi releiloado
        public DateTime Data { get; set; }               // Data do leilão
        public int Sequencia { get; set; }               // (se precisar da ordenação)
        /// <summary>
        /// True for the main auction, false for the Diversos auction; report totals split on this
        /// flag.
        /// </summary>
        public bool LeilaoPrincipal { get; set; }        // "Principal" ou "Diversos"
        
        // Doação
        // Se não possuir valor indica que o gado 
        // foi doado para a pessoa indicada no "DoadoPara"
        // Pessoa que doou o lote
        public Guid? DoadoPorId { get; set; }  // Chave estrangeira para quem doou
        
        // Campos de controle do registro
        public Guid CreatedBy { get; set; }                 // Usuário que registrou
        public DateTime CreatedAt { get; set; }             // Data do registro
        public DateTime? UpdatedAt { get; set; }            // Data da última alteração
        public DateTime? DeletedAt { get; set; }            // Data de exclusão
        
        // Navegação
        public required Festa Festa { get; set; }
        public required FestaPrendaSeparada Prenda { get; set; }
        public required Pessoa Arrematador { get; set; }
        public Pessoa? DoadoPara { get; set; }
        public Pessoa? DoadoPor { get; set; }
        // A coleção de contas é inicializada para evitar null reference
        public ICollection<ContaReceber> ContasReceber { get; set; } = new List<ContaReceber>();
        public ICollection<EntregaGado>? EntregasGado { get; set; }
        
    }
}
