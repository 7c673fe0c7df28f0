/*
 * Immutable record holding four string variants of one photo, from Original down to Small.
 */
namespace Cyredex.Application.DTOs;

public record PexelsPhotoSrc(
    string Original,
    string Large,
    string Medium,
    string Small
);
