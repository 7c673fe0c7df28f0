/*
 * Routes each background search or lookup to one of two backends, reading the configured Pexels
 * API key again on every call. When the key is present and not blank, the direct Pexels client
 * serves the call; otherwise the server client does. Both backends implement the same interface,
 * so each public method forwards its arguments unchanged to whichever one Pick returns.
 */
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Microsoft.Extensions.Configuration;

namespace Cyredex.Infrastructure.External;

/// <summary>
/// Picks the right background-search backend per call: the user's own Pexels
/// API key goes straight to api.pexels.com; with no key the request is proxied
/// through Cyredex.
/// </summary>
public sealed class DesktopBackgroundSearchClient : IBackgroundSearchClient
{
    private PexelsClient _direct;

    private ServerBackgroundSearchClient _server;

    private IConfiguration _configuration;

    public DesktopBackgroundSearchClient(PexelsClient direct, ServerBackgroundSearchClient server, IConfiguration configuration)
    {
        this._direct = direct;
        this._server = server;
        this._configuration = configuration;
    }

    private IBackgroundSearchClient Pick()
    {
        // A missing, empty or whitespace-only key all count as no key. Because the key is read per
        // call, one instance can switch backends between calls if the configuration value changes.
        return !string.IsNullOrWhiteSpace(this._configuration["ExternalApis:Pexels:ApiKey"]) ? this._direct : this._server;
    }

    public Task<PexelsSearchResult?> SearchVideosAsync(string query, int page, int perPage, int? minDurationSec, int? maxDurationSec, CancellationToken ct)
    {
        return this.Pick().SearchVideosAsync(query, page, perPage, minDurationSec, maxDurationSec, ct);
    }

    public Task<PexelsPhotoSearchResult?> SearchPhotosAsync(string query, int page, int perPage, CancellationToken ct)
    {
        return this.Pick().SearchPhotosAsync(query, page, perPage, ct);
    }

    public Task<PexelsVideo?> GetVideoByIdAsync(int id, CancellationToken ct)
    {
        return this.Pick().GetVideoByIdAsync(id, ct);
    }

    public Task<PexelsPhoto?> GetPhotoByIdAsync(int id, CancellationToken ct)
    {
        return this.Pick().GetPhotoByIdAsync(id, ct);
    }
}
