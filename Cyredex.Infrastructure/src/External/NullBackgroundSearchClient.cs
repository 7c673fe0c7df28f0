using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;

namespace Cyredex.Infrastructure.External;

/// <summary>
/// Used on a server without a Pexels API key: every search is empty and every lookup finds
/// nothing, without any HTTP call.
/// </summary>
public sealed class NullBackgroundSearchClient : IBackgroundSearchClient
{
    public Task<PexelsSearchResult> SearchVideosAsync(string query, int page, int perPage,
        int? minDurationSec, int? maxDurationSec, CancellationToken ct) =>
        Task.FromResult(new PexelsSearchResult(0, page, perPage, [], null, null));

    public Task<PexelsPhotoSearchResult> SearchPhotosAsync(string query, int page, int perPage,
        CancellationToken ct) =>
        Task.FromResult(new PexelsPhotoSearchResult(0, page, perPage, [], null!, null!));

    public Task<PexelsVideo?> GetVideoByIdAsync(int id, CancellationToken ct) =>
        Task.FromResult<PexelsVideo?>(null);

    public Task<PexelsPhoto?> GetPhotoByIdAsync(int id, CancellationToken ct) =>
        Task.FromResult<PexelsPhoto?>(null);
}
