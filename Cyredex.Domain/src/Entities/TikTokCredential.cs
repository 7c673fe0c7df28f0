namespace Cyredex.Domain.Entities;

public class TikTokCredential
{
    public int Id { get; set; }
    public string UserId { get; set; } = string.Empty;
    public string EncryptedRefreshToken { get; set; } = string.Empty;
    public string? OpenId { get; set; }
    public string? Username { get; set; }
    public DateTime ConnectedAt { get; set; }
}
