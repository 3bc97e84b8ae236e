/*
 * Key-value setting entity; both Descricao and Valor are required, so every object initializer
 * must set them.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoZo.Models
{
    public class Configuracoes
    {
        public int Id { get; set; }

        public required string Descricao { get; set; }

        public required string Valor { get; set; }
    }
}
