/*
 * EF Core entity mapped to the Pessoas table, with a Guid key, a required Nome and CPF_CNPJ stored
 * under that column name. Creator and timestamp fields sit beside collections linking to
 * PessoaEndereco, PessoaTelefone, ContaReceber, EntregaGado and FestaLeilao rows.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoZo.Models
{
    [Table("Pessoas")]
    public class Pessoa
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public required string Nome { get; set; }

        public string? Apelido { get; set; }

        [Column("CPF_CNPJ")]
        public string? CPF_CNPJ { get; set; }

        [Required]
        public Guid CreatedBy { get; set; }

        [Required]
        public DateTime CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }

        public DateTime? DeletedAt { get; set; }
        /// <summary>
        /// These navigation collections have no initializer, so they stay null unless EF Core loads
        /// them or the caller sets them.
        /// </summary>
        public ICollection<PessoaEndereco> Enderecos { get; set; }
        public ICollection<PessoaTelefone> Telefones { get; set; }
        public ICollection<ContaReceber> ContasReceber { get; set; }
        public ICollection<EntregaGado> EntregasGado { get; set; }
        public ICollection<FestaLeilao> Leiloes { get; set; }
    }
}
