/*
 * Derives 32 bytes with PBKDF2 (SHA-256, 10,000 iterations) from the password and the Base64 salt,
 * and compares their Base64 text with the stored hash.
 */
using System.Security.Cryptography;

namespace PrinoZo.Helpers;

public class SenhaHelper
{
    public static bool VerificarSenha(string senha, string saltBase64, string hashEsperadoBase64)
    {
        byte[] salt = Convert.FromBase64String(saltBase64);
        using (var rfc = new Rfc2898DeriveBytes(senha, salt, 10000, HashAlgorithmName.SHA256))
        {
            string hashCalculado = Convert.ToBase64String(rfc.GetBytes(32));
            return hashCalculado == hashEsperadoBase64;
        }
    }
}
