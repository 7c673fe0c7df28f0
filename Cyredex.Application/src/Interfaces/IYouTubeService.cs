/*
 * Contract for uploading a user's video file with a title and description, returning a string.
 */
namespace Cyredex.Application.Interfaces;

public interface IYouTubeService
{
    Task<string> UploadVideoAsync(string userId, string videoFilePath, string title,
        string description, CancellationToken ct);
}
