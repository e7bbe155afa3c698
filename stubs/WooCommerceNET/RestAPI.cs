// Stand-in for the WooCommerceNET package (not served here): the REST client behind WCObject.
// Real HTTP + JSON against {url}/wp-json/wc/v3/ with basic auth from the consumer key/secret.
using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WooCommerceNET;

public class RestAPI : IDisposable
{
    private readonly HttpClient _http;

    internal static readonly JsonSerializerSettings Json = new()
    {
        NullValueHandling = NullValueHandling.Ignore,
        Converters = { new DecimalAsStringConverter() },
    };

    /// <param name="url">The site address (…/wp-json/wc/v3 is appended unless it is already there).</param>
    public RestAPI(string url, string key, string secret)
    {
        string root = url.Trim().TrimEnd('/');
        if (!root.Contains("/wp-json/", StringComparison.OrdinalIgnoreCase))
            root += "/wp-json/wc/v3";
        Url = root + "/";
        _http = new HttpClient { BaseAddress = new Uri(Url) };
        _http.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{key}:{secret}")));
    }

    /// <summary>Base address of the API, ending in "/wp-json/wc/v3/".</summary>
    public string Url { get; }

    /// <summary>Cancels every request still running on this client.</summary>
    public void CancelPendingRequests() => _http.CancelPendingRequests();

    public void Dispose() => _http.Dispose();

    /// <summary>Sends one request and reads the JSON answer as <typeparamref name="T"/>.</summary>
    /// <exception cref="WooCommerceException">The shop answered with an error status or not with JSON.</exception>
    public async Task<T> SendAsync<T>(HttpMethod method, string endpoint, object? body = null, IDictionary<string, string>? query = null)
        => Read<T>((await SendRawAsync(method, endpoint, body, query)).Json, endpoint);

    /// <summary>GET of a list; without a "page" parameter every page is fetched (per_page 100 unless given).</summary>
    public async Task<List<T>> GetAllAsync<T>(string endpoint, IDictionary<string, string>? query = null)
    {
        var q = new Dictionary<string, string>(query ?? new Dictionary<string, string>());
        bool allPages = !q.ContainsKey("page");
        q.TryAdd("per_page", "100");
        List<T> all = [];
        for (int page = 1; ; page++)
        {
            if (allPages)
                q["page"] = page.ToString(CultureInfo.InvariantCulture);
            (string json, int totalPages) = await SendRawAsync(HttpMethod.Get, endpoint, null, q);
            all.AddRange(Read<List<T>>(json, endpoint));
            if (!allPages || page >= totalPages)
                return all;
        }
    }

    private async Task<(string Json, int TotalPages)> SendRawAsync(HttpMethod method, string endpoint, object? body, IDictionary<string, string>? query)
    {
        string uri = endpoint.TrimStart('/');
        if (query is { Count: > 0 })
            uri += "?" + string.Join("&", query.Select(p => $"{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString(p.Value)}"));
        using var request = new HttpRequestMessage(method, uri);
        if (body is not null)
            request.Content = new StringContent(JsonConvert.SerializeObject(body, Json), Encoding.UTF8, "application/json");
        using HttpResponseMessage response = await _http.SendAsync(request);
        string text = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            throw new WooCommerceException(ErrorOf(text) ?? $"{(int)response.StatusCode} {response.ReasonPhrase}", (int)response.StatusCode);
        }
        int pages = response.Headers.TryGetValues("X-WP-TotalPages", out var values)
            && int.TryParse(values.FirstOrDefault(), out int n) ? n : 1;
        return (text, pages);
    }

    private static string? ErrorOf(string text)
    {
        try
        {
            return JToken.Parse(text) is JObject o ? (string?)o["message"] : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private T Read<T>(string json, string endpoint)
    {
        try
        {
            return JsonConvert.DeserializeObject<T>(json, Json)
                ?? throw new WooCommerceException($"Empty answer from {Url}{endpoint}.", 200);
        }
        catch (JsonException ex)
        {
            throw new WooCommerceException($"The answer from {Url}{endpoint} is not WooCommerce JSON: {ex.Message}", 200);
        }
    }

    // WooCommerce sends prices, weights and sizes as strings ("" when unset).
    private sealed class DecimalAsStringConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(decimal) || objectType == typeof(decimal?);

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            string? s = reader.TokenType == JsonToken.Null ? null : Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
            if (string.IsNullOrWhiteSpace(s))
                return objectType == typeof(decimal) ? 0m : null;
            return decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
            => writer.WriteValue(((decimal)value!).ToString(CultureInfo.InvariantCulture));
    }
}

/// <summary>An error answer from the shop; Message is the server's message.</summary>
public class WooCommerceException(string message, int statusCode) : Exception(message)
{
    public int StatusCode { get; } = statusCode;
}
