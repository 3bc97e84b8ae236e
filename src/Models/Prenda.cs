using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoZo.Models
{
    /// <summary>
    /// A donated item; Tipo is optional and stored as text.
    /// </summary>
    [Table("Prendas")]
    public class Prenda
    {
        [Key]
        [Column(TypeName = "TEXT")]
        public Guid Id { get; set; }

        [Required]
        [Column(TypeName = "TEXT")]
        public required string Nome { get; set; }

        [Column(TypeName = "TEXT")]
        public TipoPrenda? Tipo { get; set; }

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
        /// Not initialised, so it is null until loaded or set.
        /// </summary>
        public ICollection<FestaPrendaSeparada> PrendasSeparadas { get; set; }
    }
}
