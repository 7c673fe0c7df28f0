/*
 * Stores one user's optional YouTube, Instagram and TikTok handles with the time they were last
 * updated.
 */
namespace Cyredex.Domain.Entities;

public class UserSocialProfile
{
    public int Id { get; set; }
    public string UserId { get; set; } = string.Empty;
    public string? YoutubeHandle { get; set; }
    public string? InstagramHandle { get; set; }
    public string? TikTokHandle { get; set; }
    public DateTime UpdatedAt { get; set; }
}
