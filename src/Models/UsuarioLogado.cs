/*
 * EF Core entity for the UsuarioLogado table: an integer key and a required Json string.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoZo.Models
{
    [Table("UsuarioLogado")]
    public class UsuarioLogado
    {
        [Key]
        public int Id { get; set; }

        [Required]
        public required string Json { get; set; }
    }
}
