using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Microsoft.Extensions.Logging;

namespace Cyredex.Infrastructure.External;

/// <summary>
/// Searches Pexels directly (REST API v1). The key is supplied by the registration: a default
/// Authorization header on the server, <see cref="PexelsKeyHandler"/> on the desktop.
///
/// Endpoints used (BaseAddress https://api.pexels.com/v1/):
///   GET ../videos/search, ../videos/videos/{id}  (https://api.pexels.com/videos/...)
///   GET search, photos/{id}
/// </summary>
public sealed class PexelsClient : IBackgroundSearchClient
{
    /// <summary>Pexels answers in snake_case: total_results, video_files, file_type, next_page…</summary>
    static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower
    };

    HttpClient _http;
    ILogger<PexelsClient> _logger;

    public PexelsClient(HttpClient http, ILogger<PexelsClient> logger)
    {
        _http = http;
        _logger = logger;
    }

    /// <summary>
    /// Returns null on 404, any other non-success status, or a network/JSON error; callers show
    /// "search failed" for null. Cancellation by the caller still propagates.
    /// </summary>
    async Task<T?> Get<T>(string relative, CancellationToken ct) where T : class
    {
        try
        {
            using var res = await _http.GetAsync(relative, ct);
            if (!res.IsSuccessStatusCode)
            {
                if (res.StatusCode != HttpStatusCode.NotFound)
                {
                    _logger.LogWarning("Pexels returned {Status} for {Path}", (int)res.StatusCode, relative);
                }
                return null;
            }

            return await res.Content.ReadFromJsonAsync<T>(JsonOptions, ct);
        }
        catch (Exception ex) when (ex is HttpRequestException
            or JsonException
            or TaskCanceledException && !ct.IsCancellationRequested)
        {
            _logger.LogWarning(ex, "Pexels request failed for {Path}", relative);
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
        var qs = $"../videos/search?query={Uri.EscapeDataString(query)}&page={page}&per_page={perPage}"
            + (minDurationSec is { } min ? $"&min_duration={min}" : "")
            + (maxDurationSec is { } max ? $"&max_duration={max}" : "");
        return Get<PexelsSearchResult>(qs, ct);
    }

    public Task<PexelsPhotoSearchResult?> SearchPhotosAsync(
        string query,
        int page,
        int perPage,
        CancellationToken ct) =>
        Get<PexelsPhotoSearchResult>(
            $"search?query={Uri.EscapeDataString(query)}&page={page}&per_page={perPage}",
            ct);

    public Task<PexelsVideo?> GetVideoByIdAsync(int id, CancellationToken ct) =>
        Get<PexelsVideo>($"../videos/videos/{id}", ct);

    public Task<PexelsPhoto?> GetPhotoByIdAsync(int id, CancellationToken ct) =>
        Get<PexelsPhoto>($"photos/{id}", ct);
}
