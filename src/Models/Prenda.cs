/*
 * EF Core entity for the Prendas table with a Guid key, a required Nome, and the same creator and
 * timestamp fields as the other models.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoZo.Models
{
    /// <summary>
    /// A donated item; Tipo is optional.
    /// </summary>
    [Table("Prendas")]
    public class Prenda
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public required string Nome { get; set; }

        public TipoPrenda? Tipo { get; set; }

        [Required]
        public Guid CreatedBy { get; set; }

        [Required]
        public DateTime CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }

        public DateTime? DeletedAt { get; set; }
        /// <summary>
        /// PrendasSeparadas has no initializer and stays null until EF Core loads it or a caller
        /// assigns it.
        /// </summary>
        public ICollection<FestaPrendaSeparada> PrendasSeparadas { get; set; }
    }
}
