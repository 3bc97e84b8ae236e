/*
 * Mutable class for login results, where every string starts empty rather than null, isAdmin
 * starts false, and property names are lowercase.
 */
namespace PrinoZo.Models
{
    public class LoginResponse
    {
        public string nome { get; set; } = "";
        public string token { get; set; } = "";
        public bool isAdmin { get; set; } = false;
        public string tokenAutenticacao { get; set; } = "";
        public string terminalId { get; set; } = "";
        public string salt { get; set; } = "";
        public string senha { get; set; } = "";
    }
}
