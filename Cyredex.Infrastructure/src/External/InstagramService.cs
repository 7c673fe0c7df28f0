using System.Text.Json;
using Cyredex.Application.Interfaces;
using Cyredex.Infrastructure.Persistence;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Cyredex.Infrastructure.External;

/// <summary>
/// Publishes Reels through the Instagram Graph API (Instagram Login tokens, graph.instagram.com):
/// create a REELS container from a public video URL, wait until Instagram has processed it, then
/// publish it. Access tokens are stored encrypted via ASP.NET Core Data Protection.
/// </summary>
public class InstagramService : IInstagramService
{
    private readonly AppDbContext _dbContext;
    private readonly IDataProtectionProvider _dataProtectionProvider;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IConfiguration _configuration;
    private readonly ILogger<InstagramService> _logger;

    /// <summary>Time between container status checks, and how many checks before giving up.</summary>
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(5);
    private const int MaxPolls = 60;

    public InstagramService(
        AppDbContext dbContext,
        IDataProtectionProvider dataProtectionProvider,
        IHttpClientFactory httpClientFactory,
        IConfiguration configuration,
        ILogger<InstagramService> logger)
    {
        _dbContext = dbContext;
        _dataProtectionProvider = dataProtectionProvider;
        _httpClientFactory = httpClientFactory;
        _configuration = configuration;
        _logger = logger;
    }

    /// <summary>
    /// The purpose string must match the one used when the token was protected, or Unprotect fails
    /// for every stored token.
    /// </summary>
    private IDataProtector Protector =>
        _dataProtectionProvider.CreateProtector("Instagram.AccessToken.v1");

    /// <summary>Same host as the token and /me calls in InstagramController.</summary>
    private string GraphBaseUrl =>
        (_configuration["Instagram:GraphBaseUrl"] ?? "https://graph.instagram.com").TrimEnd('/') + "/";

    /// <summary>Returns the published media id.</summary>
    public async Task<string> PostReelAsync(string userId, string videoUrl, string? caption, CancellationToken ct)
    {
        var credential = await _dbContext.InstagramCredentials
            .AsNoTracking()
            .FirstOrDefaultAsync(c => c.UserId == userId, ct)
            ?? throw new InvalidOperationException("Instagram nuk është i lidhur për këtë user.");

        var accessToken = DecryptAccessToken(credential.EncryptedAccessToken);
        var client = _httpClientFactory.CreateClient();
        var baseUrl = GraphBaseUrl;

        // 1. Container: Instagram downloads the video from videoUrl itself.
        var form = new Dictionary<string, string>
        {
            ["media_type"] = "REELS",
            ["video_url"] = videoUrl,
            ["access_token"] = accessToken
        };
        if (caption is not null)
        {
            form["caption"] = caption;
        }
        var containerId = await PostForIdAsync(client, $"{baseUrl}{credential.InstagramUserId}/media", form, ct);
        _logger.LogInformation("Instagram: container {ContainerId} u krijua për userId={UserId}", containerId, userId);

        // 2. Wait for processing; ERROR and EXPIRED are final.
        var statusUrl = $"{baseUrl}{containerId}?fields=status_code&access_token={Uri.EscapeDataString(accessToken)}";
        for (var poll = 0; ; poll++)
        {
            using var resp = await client.GetAsync(statusUrl, ct);
            var body = await resp.Content.ReadAsStringAsync(ct);
            if (!resp.IsSuccessStatusCode)
            {
                throw new InvalidOperationException($"Instagram status HTTP {(int)resp.StatusCode}: {body}");
            }

            using var doc = JsonDocument.Parse(body);
            var status = doc.RootElement.TryGetProperty("status_code", out var s) ? s.GetString() : null;
            if (status == "FINISHED")
            {
                break;
            }
            if (status is "ERROR" or "EXPIRED")
            {
                throw new InvalidOperationException($"Instagram nuk e përpunoi videon (status {status}).");
            }
            if (poll + 1 >= MaxPolls)
            {
                throw new InvalidOperationException("Instagram nuk e përfundoi përpunimin e videos në kohë.");
            }

            await Task.Delay(PollInterval, ct);
        }

        // 3. Publish the finished container.
        var mediaId = await PostForIdAsync(client, $"{baseUrl}{credential.InstagramUserId}/media_publish",
            new Dictionary<string, string>
            {
                ["creation_id"] = containerId,
                ["access_token"] = accessToken
            }, ct);

        _logger.LogInformation("Instagram: Reel u publikua, mediaId={MediaId}", mediaId);
        return mediaId;
    }

    /// <summary>Both Graph calls answer {"id": "..."}; anything else is an error with the body in the message.</summary>
    private static async Task<string> PostForIdAsync(
        HttpClient client, string url, Dictionary<string, string> form, CancellationToken ct)
    {
        using var resp = await client.PostAsync(url, new FormUrlEncodedContent(form), ct);
        var body = await resp.Content.ReadAsStringAsync(ct);
        if (!resp.IsSuccessStatusCode)
        {
            throw new InvalidOperationException($"Instagram HTTP {(int)resp.StatusCode}: {body}");
        }

        using var doc = JsonDocument.Parse(body);
        return doc.RootElement.TryGetProperty("id", out var id) && id.GetString() is { Length: > 0 } value
            ? value
            : throw new InvalidOperationException("Instagram nuk ktheu id.");
    }

    /// <summary>Encrypt access token for storage.</summary>
    public string EncryptAccessToken(string accessToken) => Protector.Protect(accessToken);

    public string DecryptAccessToken(string encrypted) => Protector.Unprotect(encrypted);
}
