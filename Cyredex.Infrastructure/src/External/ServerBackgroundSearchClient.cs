/*
 * Sends GET requests to a server endpoint and deserializes the JSON into the same result types the
 * direct Pexels client returns. Each public method builds a relative path with a query string and
 * goes through Get. Get adds the app header, logs non-success statuses, and turns network, JSON
 * and timeout failures into null.
 */
using System.Net.Http.Json;
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Microsoft.Extensions.Logging;

namespace Cyredex.Infrastructure.External;

/// <summary>
/// Searches backgrounds through the Cyredex server, which proxies to Pexels.
/// Used when no Pexels API key of the user's own is configured.
/// </summary>
public sealed class ServerBackgroundSearchClient : IBackgroundSearchClient
{
    HttpClient _http;
    ILogger<ServerBackgroundSearchClient> _logger;

    public ServerBackgroundSearchClient(HttpClient http, ILogger<ServerBackgroundSearchClient> logger)
    {
        _http = http;
        _logger = logger;
    }

    /// <summary>
    /// Returns null both for a non-success status and for a caught failure, so a caller sees the
    /// same value for an outage and for a missing result.
    /// </summary>
    async Task<T?> Get<T>(string relative, CancellationToken ct) where T : class
    {
        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Get, relative);
            // The header is added to each request message, which leaves the HttpClient's default
            // headers untouched.
            req.Headers.Add(AppHeader, AppHeaderValue);

            using var res = await _http.SendAsync(req, ct);
            if (!res.IsSuccessStatusCode)
            {
                _logger.LogWarning(
                    "Background search via server returned {Status} for {Path}",
                    (int)res.StatusCode,
                    relative);
                return null;
            }

            // A JSON null body yields null; malformed JSON throws JsonException, which the filter
            // below catches.
            return await res.Content.ReadFromJsonAsync<T>(ct);
        }
        catch (Exception ex) when (ex is HttpRequestException
            or InvalidOperationException
            or System.Text.Json.JsonException
            or TaskCanceledException && !ct.IsCancellationRequested)
        {
            // TaskCanceledException is swallowed only when the caller's token was not cancelled,
            // as with a timeout; a real caller cancellation propagates.
            _logger.LogWarning(ex, "Background search via server failed (offline?)");
            return null;
        }
    }

    public Task<PexelsSearchResult?> SearchVideosAsync(
        string query,
        int page,
        int perPage,
        int? minDurationSec,
        int? maxDurationSec,
        CancellationToken ct)
    {
        // Example: query "sunset sky", page 2, perPage 15 and max 30 give
        // videos?q=sunset%20sky&page=2&perPage=15&max=30. A null bound leaves its parameter out.
        var qs = $"videos?q={Uri.EscapeDataString(query)}&page={page}&perPage={perPage}"
            + (minDurationSec is { } min ? $"&min={min}" : "")
            + (maxDurationSec is { } max ? $"&max={max}" : "");
        return Get<PexelsSearchResult>(qs, ct);
    }

    public Task<PexelsPhotoSearchResult?> SearchPhotosAsync(
        string query,
        int page,
        int perPage,
        CancellationToken ct) =>
        Get<PexelsPhotoSearchResult>(
            $"photos?q={Uri.EscapeDataString(query)}&page={page}&perPage={perPage}",
            ct);

    /// <summary>
    /// Lookups by id use the singular video/ and photo/ paths, unlike the plural search paths.
    /// </summary>
    public Task<PexelsVideo?> GetVideoByIdAsync(int id, CancellationToken ct) =>
        this.Get<PexelsVideo>($"video/{id}", ct);

    public Task<PexelsPhoto?> GetPhotoByIdAsync(int id, CancellationToken ct) =>
        this.Get<PexelsPhoto>($"photo/{id}", ct);

    /// <summary>
    /// Get sends this header with AppHeaderValue on every request.
    /// </summary>
    public const string AppHeader = "X-Cyredex-Desktop";
    public const string AppHeaderValue = "1";
    public const string RateLimitPolicy = "desktop-backgrounds";
}
