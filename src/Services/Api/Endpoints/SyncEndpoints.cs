/*
 * Moves change logs between this terminal and the sync API. EnviarLogsAsync uploads a batch with a
 * timeout on each attempt and exponential backoff, built on ReadBodyAsync and DelayBackoffAsync.
 * BaixarLogsAsync fetches logs newer than a timestamp, and VerificaQtdLogParaDownload asks how
 * many are waiting. Upload and count need Program.Usuario set, since its Id is sent as terminalId.
 */
using PrinoZo.Models;
using PrinoZo.Services.Api.Endpoints;
using Serilog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoZo.Services.Api.Endpoints
{
    public class SyncEndpoints
    {
        private readonly HttpClient _http;

        public SyncEndpoints(HttpClient http)
        {
            _http = http;
        }

        /// <summary>
        /// Returns only after a 2xx reply. Throws InvalidOperationException with no user,
        /// HttpRequestException for a final error status, and the last failure's exception once
        /// five attempts are used.
        /// </summary>
        public async Task EnviarLogsAsync(List<LogAlteracoes> logs, CancellationToken ct = default)
        {
            var user = Program.Usuario;

            if (user == null)
                throw new InvalidOperationException("Usuário não logado.");

            var payload = new { terminalId = user.Id, logs };

            // One counter serves status retries, timeouts and transport failures alike, so there
            // are at most five attempts in any mix.
            int maxRetries = 5;
            int baseDelayMs = 300;

            for (int tentativa = 1; ; tentativa++)
            {
                // A fresh 30-second limit for each attempt, linked to ct so caller cancellation
                // also ends the request; disposed at the end of every iteration.
                using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                timeoutCts.CancelAfter(TimeSpan.FromSeconds(30));

                HttpResponseMessage? resp = null;
                try
                {
                    resp = await _http
                        .PostAsJsonAsync("/sync/uploadLogs", payload, timeoutCts.Token)
                        .ConfigureAwait(false);

                    // Retentar em situações transitórias
                    if (resp.StatusCode == HttpStatusCode.TooManyRequests ||
                        resp.StatusCode == HttpStatusCode.RequestTimeout ||
                        (int)resp.StatusCode >= 500)
                    {
                        // On the fifth retryable status, the body, cut to 1024 characters, goes
                        // into the exception instead of another wait.
                        if (tentativa >= maxRetries)
                        {
                            var body = await ReadBodyAsync(resp).ConfigureAwait(false);
                            throw new HttpRequestException(
                                $"Falha ao enviar logs (tentativa {tentativa}). " +
                                $"Status {(int)resp.StatusCode} {resp.ReasonPhrase}. Body: {body}");
                        }

                        // Backoff waits on ct, not the timeout source, so the 30-second limit
                        // covers only the request.
                        await DelayBackoffAsync(tentativa, baseDelayMs, ct).ConfigureAwait(false);
                        continue;
                    }

                    // Se chegou aqui, temos resposta final; lança se não for 2xx
                    resp.EnsureSuccessStatusCode();
                    break; // sucesso
                }
                catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested && tentativa < maxRetries)
                {
                    // If ct itself was cancelled, the linked source reports it too and this filter
                    // matches. The delay then throws at once on the cancelled ct, so caller
                    // cancellation still escapes.
                    await DelayBackoffAsync(tentativa, baseDelayMs, ct).ConfigureAwait(false);
                    continue;
                }
                // A status already answered (EnsureSuccessStatusCode) is final; only transport
                // failures, which carry no status, are retried.
                catch (HttpRequestException ex) when (ex.StatusCode == null && tentativa < maxRetries)
                {
                    await DelayBackoffAsync(tentativa, baseDelayMs, ct).ConfigureAwait(false);
                    continue;
                }
                finally
                {
                    resp?.Dispose();
                }
            }
        }

        public async Task<List<LogAlteracoes>> BaixarLogsAsync(DateTime lastSync)
        {
            // The "O" format gives a round-trip ISO 8601 timestamp that keeps the DateTime kind;
            // escaped, so the "+" of a positive offset is not read as a space.
            var uri = $"/sync/downloadLogs?lastSync={Uri.EscapeDataString(lastSync.ToString("O"))}";
            var logs = await _http.GetFromJsonAsync<List<LogAlteracoes>>(uri);
            // A JSON null body yields an empty list; a non-success status throws from
            // GetFromJsonAsync.
            return logs ?? new List<LogAlteracoes>();
        }

        public async Task<int?> VerificaQtdLogParaDownload(DateTime lastSync)
        {
            try
            {
                var user = Program.Usuario ?? throw new InvalidOperationException("Usuário não logado.");

                var path = $"/sync/countLogs?terminalId={user.Id}&lastSync={Uri.EscapeDataString(lastSync.ToString("o"))}";

                return await _http.GetFromJsonAsync<int>(path);
            }
            catch (Exception ex)
            {
                // Every failure, including no logged-in user, becomes null, so callers can tell
                // "unknown" apart from a count of 0.
                return null;
            }

        }

        // --- Helpers ---
        internal static async Task<string> ReadBodyAsync(HttpResponseMessage r)
        {
            try
            {
                var content = await r.Content.ReadAsStringAsync().ConfigureAwait(false);
                // Example: a 1500-character body returns its first 1024 characters plus "…"; a
                // read failure yields an empty string.
                return content.Length > 1024 ? content[..1024] + "…" : content; // limita pra log
            }
            catch { return ""; }
        }

        internal static Task DelayBackoffAsync(int tentativa, int baseDelayMs, CancellationToken ct)
        {
            // jitter simples para evitar thundering herd
            var jitter = Random.Shared.Next(100, 400);
            // With base 300 ms, attempts 1 to 4 wait 300, 600, 1200 and 2400 ms, each plus 100–399
            // ms of jitter. The 10,000 ms cap matters only for larger attempts or bases.
            var delay = Math.Min(baseDelayMs * (int)Math.Pow(2, tentativa - 1), 10_000) + jitter;
            return Task.Delay(delay, ct);
        }
    }
}
