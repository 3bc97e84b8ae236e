/*
 * EF Core entity for the Terminais table holding a name, admin flag, login, password,
 * authentication token and salt, with timestamps but, unlike the other models, no CreatedBy.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoZo.Models
{
    [Table("Terminais")]
    public class Terminal
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        [Column("Nome")]
        public required string Nome { get; set; }

        [Required]
        [Column("Admin")]
        public required bool IsAdmin { get; set; }

        /// <summary>
        /// Login and IsAdmin map to the columns Usuario and Admin, so SQL written against the table
        /// must use those names.
        /// </summary>
        [Required]
        [Column("Usuario")]
        public required string Login { get; set; }

        [Required]
        [Column("Senha")]
        public required string Senha { get; set; }

        [Required]
        public required string TokenAutenticacao { get; set; }

        [Required]
        public required string Salt { get; set; }

        [Required]
        public DateTime CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }

        public DateTime? DeletedAt { get; set; }
    }
}
