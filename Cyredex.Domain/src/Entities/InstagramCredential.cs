/*
 * Links a user to an Instagram account, keeping the access token only in encrypted form, with its
 * expiry and connection time.
 */
namespace Cyredex.Domain.Entities;

public class InstagramCredential
{
    public int Id { get; set; }
    public string UserId { get; set; } = string.Empty;
    public string EncryptedAccessToken { get; set; } = string.Empty;
    public string InstagramUserId { get; set; } = string.Empty;
    public string? InstagramUsername { get; set; }
    public DateTime ExpiresAt { get; set; }
    public DateTime ConnectedAt { get; set; }
}
