/*
 * Serves background video and photo searches and single-item lookups by handing each action to an
 * injected search client, with every action going through one cached helper. The helper returns
 * 404 when the app runs with the desktop profile or when the request's desktop header is not
 * exactly "1". Otherwise it looks up a prefixed, lowercased key in the shared memory cache and
 * calls the client only on a miss. Fetched results are cached for a fixed period, and a null
 * result becomes 502.
 */
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Cyredex.Infrastructure;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Caching.Memory;

namespace Cyredex.Web.Controllers.Api;

/// <summary>
/// Proxy per desktop-portable backgrounds.
/// Vetem ON ne web build; kur APP_PROFILE=desktop → 404 gjithmone.
///
/// Sigurimi: kerkohet header "X-Cyredex-Desktop: 1" (vetem desktop app e dergon).
/// Cache: 30 min per te reduktuar quota Pexels + per shpejtesi.
/// </summary>
[ApiController]
[AllowAnonymous]
[Route("api/desktop/backgrounds")]
[EnableRateLimiting("desktop-backgrounds")]
public class DesktopBackgroundProxyController(
    IBackgroundSearchClient search,
    IMemoryCache cache,
    IConfiguration configuration) : ControllerBase
{
    /// <summary>
    /// Passed to cache.Set as an expiry relative to now, so an entry is dropped 30 minutes after it
    /// is stored, however often it is read in between.
    /// </summary>
    private static readonly TimeSpan CacheFor = TimeSpan.FromMinutes(30);

    /// <summary>
    /// The key embeds every query argument, so requests share an entry only when all of them match.
    /// perPage is clamped to 1–40 before the client sees it, so 100 becomes 40 and 0 becomes 1.
    /// </summary>
    [HttpGet("videos")]
    public Task<IActionResult> Videos(
        string? q,
        int page = 1,
        int perPage = 20,
        int? min = null,
        int? max = null,
        CancellationToken ct = default)
        => Cached(
            $"v|{q}|{page}|{perPage}|{min}|{max}",
            () => search.SearchVideosAsync(q, page, Math.Clamp(perPage, 1, 40), min, max, ct));

    [HttpGet("photos")]
    public Task<IActionResult> Photos(string? q, int page = 1, int perPage = 20, CancellationToken ct = default)
        => Cached(
            $"p|{q}|{page}|{perPage}",
            () => search.SearchPhotosAsync(q, page, Math.Clamp(perPage, 1, 40), ct));

    [HttpGet("video/{id:int}")]
    public Task<IActionResult> Video(int id, CancellationToken ct = default)
        => Cached($"vid|{id}", () => search.GetVideoByIdAsync(id, ct));

    [HttpGet("photo/{id:int}")]
    public Task<IActionResult> Photo(int id, CancellationToken ct = default)
        => Cached($"pho|{id}", () => search.GetPhotoByIdAsync(id, ct));

    private async Task<IActionResult> Cached<T>(string key, Func<Task<T?>> fetch) where T : class
    {
        if (DependencyInjection.IsDesktop(configuration)) return NotFound();
        if (!string.Equals(Request.Headers["X-Cyredex-Desktop"], "1", StringComparison.Ordinal))
            return NotFound();

        // Lowercasing lets "Sea" and "sea" hit the same entry, and the prefix keeps these keys
        // apart from other entries in the shared cache.
        key = "desktop-bg|" + key.ToLowerInvariant();
        if (cache.TryGetValue(key, out T? cached) && cached is not null)
            return Ok(cached);

        var value = await fetch();
        // A null from the client is left uncached, so the next identical request calls upstream
        // again.
        if (value is null) return StatusCode(502);

        cache.Set(key, value, CacheFor);
        return Ok(value);
    }
}
