/*
 * Calls the login endpoints over the shared HttpClient. Both methods post a JSON body and map the
 * reply three ways: a success status yields the deserialized LoginResponse, 401 becomes an
 * HttpRequestException carrying the server's error text, and any other status yields null.
 */
using PrinoZo.Models;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Serilog;

namespace PrinoZo.Services.Api.Endpoints
{
    /// <summary>
    /// Shape of the JSON body read on a 401; its erro text becomes the exception message.
    /// </summary>
    public class ErrorDto
    {
        public required string erro { get; set; }
    }

    public class AuthEndpoints
    {
        private readonly HttpClient _http;

        public AuthEndpoints(HttpClient http)
        {
            _http = http;
        }
        /// <summary>
        /// Network and JSON failures are rethrown unchanged. Callers thus see a LoginResponse (null
        /// if the body is JSON null), null for other non-success statuses, or an exception.
        /// </summary>
        public async Task<LoginResponse?> LoginAsync(string login, string senha)
        {
            // POST JSON: { login, senha }
            try
            {
                var resp = await _http.PostAsJsonAsync("/auth/login", new { login, senha });

                if (resp.IsSuccessStatusCode)
                {
                    return await resp.Content.ReadFromJsonAsync<LoginResponse>();
                }
                else if (resp.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var errObj = await resp.Content.ReadFromJsonAsync<ErrorDto>();
                    // The fixed message is used when the body is the JSON literal null; a body
                    // that isn't JSON throws from ReadFromJsonAsync instead.
                    throw new HttpRequestException(errObj?.erro ?? "Usuário ou senha inválido");
                }
                else
                {
                    // Outros códigos
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Same flow as LoginAsync, posting the token as tokenAutenticacao to /auth/withToken.
        /// </summary>
        public async Task<LoginResponse?> LoginComToken(string tokenAutenticacao )
        {
            try
            {
                var resp = await _http.PostAsJsonAsync("/auth/withToken", new { tokenAutenticacao });

                if (resp.IsSuccessStatusCode)
                {
                    return await resp.Content.ReadFromJsonAsync<LoginResponse>();
                }
                else if (resp.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var errObj = await resp.Content.ReadFromJsonAsync<ErrorDto>();
                    throw new HttpRequestException(errObj?.erro ?? "Usuário ou senha inválido");
                }
                else
                {
                    // Outros códigos
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        
    }
}
