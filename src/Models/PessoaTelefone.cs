/*
 * EF Core entity for the Pessoa_Telefone table, where Descricao and Telefone map to the
 * Telefone_Descricao and Telefone_Numero columns, plus an editable subclass.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoZo.Models
{
    [Table("Pessoa_Telefone")]
    public class PessoaTelefone
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public Guid PessoaId { get; set; }

        [Column("Telefone_Descricao")]
        public string? Descricao { get; set; }

        [Required]
        [Column("Telefone_Numero")]
        public required string Telefone { get; set; }

        [Required]
        public Guid CreatedBy { get; set; }

        [Required]
        public DateTime CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }

        public DateTime? DeletedAt { get; set; }

        /// <summary>
        /// The required navigation forces object initializers to supply Pessoa alongside PessoaId.
        /// </summary>
        [ForeignKey(nameof(PessoaId))]
        public required Pessoa Pessoa { get; set; }
    }

    /// <summary>
    /// Adds EmEdicao, NovoTelefone and NovaDescricao beside the inherited Telefone and Descricao,
    /// holding pending values apart from the mapped ones.
    /// </summary>
    public class PessoaTelefoneEditavel : PessoaTelefone
    {
        public bool EmEdicao { get; set; } = false;
        public string? NovoTelefone { get; set; }
        public string? NovaDescricao { get; set; }
    }
}
