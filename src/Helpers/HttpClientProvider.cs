/*
 * Holds one process-wide HttpClient and uses it for a connectivity probe. The probe sends a GET to
 * an endpoint that answers 204 No Content. It reports online only when exactly 204 arrives within
 * three seconds.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;

namespace AldeZa.Helpers;

public static class HttpClientProvider
{
    public static readonly HttpClient Instance = new HttpClient();
}

public static class NetworkCheck
{
    private static readonly HttpClient httpClient = HttpClientProvider.Instance;

    public static async Task<bool> IsOnlineAsync()
    {
        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(3));
            using var request = new HttpRequestMessage(HttpMethod.Get, "http://clients3.google.com/generate_204");
            // ResponseHeadersRead lets the call complete once the headers arrive, without
            // buffering a body.
            using var response = await httpClient.SendAsync(
                request,
                HttpCompletionOption.ResponseHeadersRead,
                cts.Token
            );
            return response.StatusCode == HttpStatusCode.NoContent;
        }
        catch
        {
            // Timeouts, cancellation, DNS failures and any other exception all count as offline.
            return false;
        }
    }
}
