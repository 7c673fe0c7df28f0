/*
 * Immutable record for one video file; Width and Height are nullable, so either may be missing.
 */
namespace Cyredex.Application.DTOs;
public record PexelsVideoFile(int Id, string Quality, string FileType, int? Width, int? Height, string Link);
