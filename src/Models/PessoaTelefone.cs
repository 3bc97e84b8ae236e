using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoZo.Models
{
    /// <summary>
    /// A person's phone, stored in columns prefixed Telefone_ to match the table layout.
    /// </summary>
    [Table("Pessoa_Telefone")]
    public class PessoaTelefone
    {
        [Key]
        [Column(TypeName = "TEXT")]
        public Guid Id { get; set; }

        [Required]
        [Column(TypeName = "TEXT")]
        public Guid PessoaId { get; set; }

        [Column("Telefone_Descricao", TypeName = "TEXT")]
        public string? Descricao { get; set; }

        [Required]
        [Column("Telefone_Numero", TypeName = "TEXT")]
        public required string Telefone { get; set; }

        [Required]
        [Column(TypeName = "TEXT")]
        public Guid CreatedBy { get; set; }

        [Required]
        [Column(TypeName = "TEXT")]
        public DateTime CreatedAt { get; set; }

        [Column(TypeName = "TEXT")]
        public DateTime? UpdatedAt { get; set; }

        [Column(TypeName = "TEXT")]
        public DateTime? DeletedAt { get; set; }

        /// <summary>
        /// Required navigation, so creating a phone also needs its Pessoa instance.
        /// </summary>
        [ForeignKey(nameof(PessoaId))]
        public required Pessoa Pessoa { get; set; }
    }

    /// <summary>
    /// Edit state kept beside the saved values so a cancel can discard the Novo fields.
    /// </summary>
    public class PessoaTelefoneEditavel : PessoaTelefone
    {
        public bool EmEdicao { get; set; } = false;
        public string? NovoTelefone { get; set; }
        public string? NovaDescricao { get; set; }
    }
}
