/*
 * Contract for posting a user's reel from a video URL, and for encrypting and decrypting access
 * tokens.
 */
namespace Cyredex.Application.Interfaces;

public interface IInstagramService
{
    Task<string> PostReelAsync(string userId, string videoUrl, string? caption, CancellationToken ct);
    string EncryptAccessToken(string accessToken);
    string DecryptAccessToken(string encrypted);
}
