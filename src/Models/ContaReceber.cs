/*
 * Receivable entry linking a Pessoa and a FestaLeilao to an amount due. It holds the due date, an
 * optional payment date, discount, surcharge, a note, audit timestamps and its change history.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoZo.Models
{
    public class ContaReceber
    {
        public Guid Id { get; set; }
        public Guid PessoaId { get; set; }
        public Guid FestaLeilaoId { get; set; }

        /// <summary>
        /// Valor, Pessoa and FestaLeilao are required members, so every object initializer must set
        /// all three, even when PessoaId and FestaLeilaoId are also given.
        /// </summary>
        public required decimal Valor { get; set; }
        public DateTime Vencimento { get; set; }
        public DateTime? DataPgto { get; set; }

        public decimal Desconto { get; set; }
        public decimal Acrescimo { get; set; }

        public string? Observacao { get; set; }

        public Guid CreatedBy { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime? DeletedAt { get; set; }

        // Propriedade de navegação: Histórico de alterações
        public ICollection<ContaReceberHistorico>? Historico { get; set; }

        // Propriedade de Navegação: Relacionamento com tabela Pessoa
        public required Pessoa Pessoa { get; set; }

        // Propriedade de Navegação: Relacionamento com tabela FestaLeilao
        public required FestaLeilao FestaLeilao { get; set; }
    }
}
