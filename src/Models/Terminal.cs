using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoZo.Models
{
    /// <summary>
    /// A login terminal; Login maps to the Usuario column, and IsAdmin to Admin.
    /// </summary>
    [Table("Terminais")]
    public class Terminal
    {
        [Key]
        [Column(TypeName = "TEXT")]
        public Guid Id { get; set; }

        [Required]
        [Column("Nome", TypeName = "TEXT")]
        public required string Nome { get; set; }

        /// <summary>
        /// A bool in a TEXT column relies on the provider conversion for reads and writes.
        /// </summary>
        [Required]
        [Column("Admin", TypeName = "TEXT")]
        public required bool IsAdmin { get; set; }

        [Required]
        [Column("Usuario", TypeName = "TEXT")]
        public required string Login { get; set; }

        [Required]
        [Column("Senha", TypeName = "TEXT")]
        public required string Senha { get; set; }

        [Required]
        [Column(TypeName = "TEXT")]
        public required string TokenAutenticacao { get; set; }

        /// <summary>
        /// Salt sits beside Senha because the two are used together when checking a password.
        /// </summary>
        [Required]
        [Column(TypeName = "TEXT")]
        public required string Salt { get; set; }

        [Required]
        [Column(TypeName = "TEXT")]
        public DateTime CreatedAt { get; set; }

        [Column(TypeName = "TEXT")]
        public DateTime? UpdatedAt { get; set; }

        [Column(TypeName = "TEXT")]
        public DateTime? DeletedAt { get; set; }
    }
}
