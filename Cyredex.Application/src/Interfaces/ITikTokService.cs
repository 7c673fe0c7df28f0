/*
 * Contract for publishing a user's video file with a title, returning a string.
 */
namespace Cyredex.Application.Interfaces;

public interface ITikTokService
{
    Task<string> PublishVideoAsync(string userId, string videoFilePath, string title,
        CancellationToken ct);
}
