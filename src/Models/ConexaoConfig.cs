/*
 * Entity for the stored database connection: server, database, user and password, plus a preferred
 * theme that defaults to "claro".
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoZo.Models
{
    public class ConexaoConfig
    {
        public int Id { get; set; }
        public string? Servidor { get; set; }
        public string? Banco { get; set; }
        public string? Usuario { get; set; }
        public string? Senha { get; set; }
        public string TemaPreferido { get; set; } = "claro";
    }
}
