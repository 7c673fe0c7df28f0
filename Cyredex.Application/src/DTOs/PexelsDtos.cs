/*
 * Records for a Pexels video search response: one page of videos with optional next and previous
 * page links. Each video carries its user and its video files.
 */
namespace Cyredex.Application.DTOs;

// From Pexels /v1/search?query=...&per_page=...
public record PexelsSearchResult(
    int TotalResults,
    int Page,
    int PerPage,
    List<PexelsVideo> Videos,
    string? NextPage,
    string? PrevPage);

public record PexelsVideo(
    int Id,
    int Width,
    int Height,
    int Duration,
    string Image,
    PexelsUser User,
    List<PexelsVideoFile> VideoFiles);
