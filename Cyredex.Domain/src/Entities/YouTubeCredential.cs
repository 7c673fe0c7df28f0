namespace Cyredex.Domain.Entities;

public class YouTubeCredential
{
    public int Id { get; set; }
    public string UserId { get; set; } = string.Empty;
    public string EncryptedRefreshToken { get; set; } = string.Empty;
    public string? ChannelId { get; set; }
    public string? ChannelTitle { get; set; }
    public DateTime ConnectedAt { get; set; }
}
