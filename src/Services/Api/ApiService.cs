/*
 * Builds one HttpClient from ApiConfig.BaseUrl and hands it to AuthEndpoints and SyncEndpoints, so
 * both send through the same default headers. BaseUrl is read only here, at construction, so later
 * changes don't reach an existing instance.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using PrinoZo.Helpers;
using PrinoZo.Services.Api.Endpoints;

namespace PrinoZo.Services.Api
{
    public class ApiService
    {
        private readonly HttpClient _http;
        public AuthEndpoints Auth { get; }
        public SyncEndpoints Sync { get; }

        public ApiService()
        {
            _http = new HttpClient
            {
                BaseAddress = new Uri(ApiConfig.BaseUrl)
            };
            // Define o Accept para JSON (mesmo que por padrão seja enviado "text/plain")
            _http.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // Instancia os sub-serviços de endpoints
            Auth = new AuthEndpoints(_http);
            Sync = new SyncEndpoints(_http);
        }

        public void SetToken(string token)
        {
            ApiConfig.JwtToken = token;
            // Replacing the default Authorization header makes every later request from Auth and
            // Sync carry this bearer token.
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
    }
}
