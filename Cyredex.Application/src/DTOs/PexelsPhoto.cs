/*
 * Immutable record for one photo: its id, pixel width and height, photographer, and a nested
 * PexelsPhotoSrc.
 */
namespace Cyredex.Application.DTOs;

public record PexelsPhoto(
    int Id,
    int Width,
    int Height,
    string Photographer,
    PexelsPhotoSrc Src
);
