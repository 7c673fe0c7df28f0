using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Cyredex.Application.Interfaces;
using Cyredex.Infrastructure.Persistence;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Cyredex.Infrastructure.External;

/// <summary>
/// Direct video post through TikTok's Content Posting API (open.tiktokapis.com v2): the stored
/// refresh token (Data Protection) buys an access token, the post is initialised with
/// FILE_UPLOAD, and the file is PUT to the returned upload URL in chunks.
/// </summary>
public class TikTokPublishService : ITikTokService
{
    private readonly AppDbContext _dbContext;
    private readonly IDataProtectionProvider _dataProtectionProvider;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IConfiguration _configuration;
    private readonly ILogger<TikTokPublishService> _logger;

    private const string TokenUrl = "https://open.tiktokapis.com/v2/oauth/token/";
    private const string InitUrl = "https://open.tiktokapis.com/v2/post/publish/video/init/";

    /// <summary>
    /// TikTok accepts chunks of 5–64 MB; the last chunk carries the remainder. Files up to one
    /// chunk go in a single piece.
    /// </summary>
    private const long ChunkSize = 10 * 1024 * 1024;

    public TikTokPublishService(
        AppDbContext dbContext,
        IDataProtectionProvider dataProtectionProvider,
        IHttpClientFactory httpClientFactory,
        IConfiguration configuration,
        ILogger<TikTokPublishService> logger)
    {
        _dbContext = dbContext;
        _dataProtectionProvider = dataProtectionProvider;
        _httpClientFactory = httpClientFactory;
        _configuration = configuration;
        _logger = logger;
    }

    private IDataProtector Protector =>
        _dataProtectionProvider.CreateProtector("TikTok.RefreshToken.v1");

    /// <summary>Returns TikTok's publish_id.</summary>
    public async Task<string> PublishVideoAsync(string userId, string videoFilePath, string title, CancellationToken ct)
    {
        var credential = await _dbContext.TikTokCredentials
            .AsNoTracking()
            .FirstOrDefaultAsync(c => c.UserId == userId, ct)
            ?? throw new InvalidOperationException("TikTok nuk është i lidhur për këtë user.");

        var clientKey = _configuration["TikTok:ClientKey"]
            ?? throw new InvalidOperationException("TikTok:ClientKey nuk është konfiguruar.");
        var clientSecret = _configuration["TikTok:ClientSecret"]
            ?? throw new InvalidOperationException("TikTok:ClientSecret nuk është konfiguruar.");

        var client = _httpClientFactory.CreateClient();

        // 1. Refresh token → access token. A rotated refresh token is not stored.
        using var tokenResp = await client.PostAsync(TokenUrl, new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["client_key"] = clientKey,
            ["client_secret"] = clientSecret,
            ["grant_type"] = "refresh_token",
            ["refresh_token"] = Protector.Unprotect(credential.EncryptedRefreshToken)
        }), ct);
        var tokenBody = await tokenResp.Content.ReadAsStringAsync(ct);
        using var tokenDoc = JsonDocument.Parse(tokenBody);
        if (!tokenResp.IsSuccessStatusCode
            || !tokenDoc.RootElement.TryGetProperty("access_token", out var tokenEl)
            || tokenEl.GetString() is not { Length: > 0 } accessToken)
        {
            throw new InvalidOperationException($"TikTok token refresh dështoi: {tokenBody}");
        }

        // 2. Initialise the post.
        var size = new FileInfo(videoFilePath).Length;
        var chunkSize = Math.Min(size, ChunkSize);
        var chunkCount = (int)(size / chunkSize);

        using var initReq = new HttpRequestMessage(HttpMethod.Post, InitUrl)
        {
            Content = JsonContent.Create(new
            {
                post_info = new { title, privacy_level = "PUBLIC_TO_EVERYONE" },
                source_info = new { source = "FILE_UPLOAD", video_size = size, chunk_size = chunkSize, total_chunk_count = chunkCount }
            })
        };
        initReq.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        using var initResp = await client.SendAsync(initReq, ct);
        var initBody = await initResp.Content.ReadAsStringAsync(ct);
        using var initDoc = JsonDocument.Parse(initBody);
        if (!initResp.IsSuccessStatusCode
            || !initDoc.RootElement.TryGetProperty("data", out var data)
            || data.GetProperty("publish_id").GetString() is not { Length: > 0 } publishId
            || data.GetProperty("upload_url").GetString() is not { Length: > 0 } uploadUrl)
        {
            throw new InvalidOperationException($"TikTok init dështoi: {initBody}");
        }

        // 3. Upload: every chunk is chunkSize bytes except the last, which runs to the end.
        await using var file = File.OpenRead(videoFilePath);
        for (var i = 0; i < chunkCount; i++)
        {
            var start = i * chunkSize;
            var length = i == chunkCount - 1 ? size - start : chunkSize;
            var buffer = new byte[length];
            file.Position = start;
            await file.ReadExactlyAsync(buffer, ct);

            using var put = new HttpRequestMessage(HttpMethod.Put, uploadUrl) { Content = new ByteArrayContent(buffer) };
            put.Content.Headers.ContentType = new MediaTypeHeaderValue("video/mp4");
            put.Content.Headers.ContentRange = new ContentRangeHeaderValue(start, start + length - 1, size);
            using var putResp = await client.SendAsync(put, ct);
            if (!putResp.IsSuccessStatusCode)
            {
                throw new InvalidOperationException(
                    $"TikTok upload dështoi te pjesa {i + 1}/{chunkCount}: HTTP {(int)putResp.StatusCode}");
            }
        }

        _logger.LogInformation("TikTok: video u dërgua, publishId={PublishId}, userId={UserId}", publishId, userId);
        return publishId;
    }
}
