/*
 * Contracts for searching background videos and photos page by page, and for fetching one of
 * either by id. Video search takes optional duration bounds in seconds, and lookups by id may
 * return null.
 */
using Cyredex.Application.DTOs;

namespace Cyredex.Application.Interfaces;

public interface IBackgroundSearchClient
{
    Task<PexelsSearchResult> SearchVideosAsync(string query, int page, int perPage,
        int? minDurationSec, int? maxDurationSec, CancellationToken ct);

    Task<PexelsPhotoSearchResult> SearchPhotosAsync(string query, int page, int perPage,
        CancellationToken ct);

    Task<PexelsVideo?> GetVideoByIdAsync(int id, CancellationToken ct);
    Task<PexelsPhoto?> GetPhotoByIdAsync(int id, CancellationToken ct);
}
