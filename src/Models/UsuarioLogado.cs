using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoZo.Models
{
    /// <summary>
    /// Keeps the logged-in session as one serialised JSON row.
    /// </summary>
    [Table("UsuarioLogado")]
    public class UsuarioLogado
    {
        /// <summary>
        /// An int key declared as TEXT, so the stored type depends on how the provider handles this
        /// column.
        /// </summary>
        [Key]
        [Column(TypeName = "TEXT")]
        public int Id { get; set; }

        [Required]
        [Column(TypeName = "TEXT")]
        public required string Json { get; set; }
    }
}
