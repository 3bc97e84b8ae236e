/*
 * EF Core entity for the Pessoa_Endereco table, tied to Pessoa through the PessoaId foreign key,
 * plus a subclass that adds edit state.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoZo.Models
{
    [Table("Pessoa_Endereco")]
    public class PessoaEndereco
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public Guid PessoaId { get; set; }

        public string? Nome { get; set; }

        public required string Endereco { get; set; }

        [Required]
        public required string Cidade { get; set; }

        [Required]
        public Guid CreatedBy { get; set; }

        [Required]
        public DateTime CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }

        public DateTime? DeletedAt { get; set; }

        /// <summary>
        /// Pessoa is a required member, so object initializers must set it even when only PessoaId
        /// is known.
        /// </summary>
        [ForeignKey(nameof(PessoaId))]
        public required Pessoa Pessoa { get; set; }
        public ICollection<EntregaGado> EntregasGado { get; set; }
    }

    /// <summary>
    /// Keeps EmEdicao and the Novo* fields beside the inherited Nome, Endereco and Cidade, so
    /// pending values are held apart from the stored ones.
    /// </summary>
    public class PessoaEnderecoEditavel : PessoaEndereco
    {
        public bool EmEdicao { get; set; } = false;
        public string? NovoNome { get; set; }
        public string? NovoEndereco { get; set; }
        public string? NovoCidade { get; set; }
    }
}
