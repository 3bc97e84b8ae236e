/*
 * Process-wide API base address, plus the last JWT stored by ApiService.SetToken.
 */
namespace PrinoZo.Services.Api
{
    public static class ApiConfig
    {
        public static string BaseUrl { get; set; } = "https://api.gerenciadorleiloes.example";
        public static string? JwtToken { get; set; }
    }
}
