/*
 * Uploads a local video file to YouTube for a user, and encrypts refresh tokens for storage. An
 * upload loads the user's stored credential, decrypts its refresh token with the same protector
 * that EncryptRefreshToken uses, and builds an OAuth credential that gets access tokens from the
 * configured token endpoint. It then streams the file as a resumable insert and returns the new
 * video ID.
 */
using Cyredex.Application.Interfaces;
using Cyredex.Infrastructure.Persistence;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.YouTube.v3;
using Google.Apis.YouTube.v3.Data;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Cyredex.Infrastructure.External;

/// <summary>
/// YouTube upload service using YouTube Data API v3 + Google OAuth.
/// Refresh token decrypted on demand via ASP.NET Core Data Protection.
/// </summary>
public class YouTubeUploadService : IYouTubeService
{
    private readonly AppDbContext _dbContext;
    private readonly IDataProtectionProvider _dataProtectionProvider;
    private readonly IConfiguration _configuration;
    private readonly ILogger<YouTubeUploadService> _logger;

    public YouTubeUploadService(
        AppDbContext dbContext,
        IDataProtectionProvider dataProtectionProvider,
        IConfiguration configuration,
        ILogger<YouTubeUploadService> logger)
    {
        _dbContext = dbContext;
        _dataProtectionProvider = dataProtectionProvider;
        _configuration = configuration;
        _logger = logger;
    }

    /// <summary>
    /// A new protector is created on each access, but the fixed purpose string makes Protect and
    /// Unprotect compatible. Changing the string makes every stored token undecryptable.
    /// </summary>
    private Microsoft.AspNetCore.DataProtection.IDataProtector Protector =>
        _dataProtectionProvider.CreateProtector("YouTube.RefreshToken.v1");

    public async Task<string> UploadVideoAsync(string userId, string videoFilePath, string title, string description, CancellationToken ct)
    {
        // Throws when the user has no stored credential, so callers must connect YouTube before
        // uploading.
        var credential = await _dbContext.YouTubeCredentials
            .AsNoTracking()
            .FirstOrDefaultAsync(c => c.UserId == userId, ct)
            ?? throw new InvalidOperationException("YouTube nuk është i lidhur për këtë user.");

        // Both client settings are required and are checked before any decryption or network work
        // is done.
        var clientId = _configuration["YouTube:ClientId"]
            ?? throw new InvalidOperationException("YouTube:ClientId nuk është konfiguruar.");
        var clientSecret = _configuration["YouTube:ClientSecret"]
            ?? throw new InvalidOperationException("YouTube:ClientSecret nuk është konfiguruar.");

        // Only works on values produced by EncryptRefreshToken under the same data protection
        // keys; otherwise Unprotect throws.
        var refreshToken = Protector.Unprotect(credential.EncryptedRefreshToken);

        // Only the token endpoint is used here, to refresh the access token. GoogleAuthorizationCodeFlow's
        // initializer fixes it to Google's; the plain one takes it as an argument.
        var flow = new AuthorizationCodeFlow(new AuthorizationCodeFlow.Initializer(
            GoogleAuthConsts.OidcAuthorizationUrl, _configuration["YouTube:TokenEndpoint"] ?? GoogleAuthConsts.OidcTokenUrl)
        {
            ClientSecrets = new ClientSecrets { ClientId = clientId, ClientSecret = clientSecret },
            Scopes = new[] { YouTubeService.Scope.YoutubeUpload }
        });

        // The response holds only the refresh token and no access token, so the credential has to
        // refresh through the flow before its first API request.
        var tokenResponse = new TokenResponse { RefreshToken = refreshToken };
        var userCredential = new UserCredential(flow, userId, tokenResponse);

        using var youtubeService = new YouTubeService(new BaseClientService.Initializer
        {
            HttpClientInitializer = userCredential,
            BaseUri = _configuration["YouTube:ApiBaseUrl"],
            ApplicationName = "Cyredex"
        });

        var video = new Video
        {
            Snippet = new VideoSnippet
            {
                Title = title,
                Description = description,
                Tags = new List<string> { "Kuran", "Islam", "Cyredex" }
            },
            Status = new VideoStatus { PrivacyStatus = "public" }
        };

        _logger.LogInformation("Duke ngarkuar video te YouTube: userId={UserId}, title={Title}", userId, title);

        // The stream is disposed when the method returns, which is after UploadAsync has finished
        // reading it.
        await using var fileStream = File.OpenRead(videoFilePath);

        // The part list "snippet,status" matches the two properties set on the video above.
        var insertRequest = youtubeService.Videos.Insert(video, "snippet,status", fileStream, "video/*");

        insertRequest.ProgressChanged += progress =>
        {
            // Only in-flight progress is logged; completion and failure are handled after
            // UploadAsync returns.
            if (progress.Status == UploadStatus.Uploading)
            {
                _logger.LogInformation("YouTube upload: {Bytes} bytes dërguar", progress.BytesSent);
            }
        };

        var result = await insertRequest.UploadAsync(ct);

        // When the upload fails without an exception, the message ends with an empty reason.
        if (result.Status == UploadStatus.Failed)
        {
            throw new InvalidOperationException($"YouTube upload dështoi: {result.Exception?.Message}");
        }

        // The response body is filled only after a completed upload, so a missing ID is treated as
        // an error.
        var videoId = insertRequest.ResponseBody?.Id
            ?? throw new InvalidOperationException("YouTube nuk ktheu video ID.");

        _logger.LogInformation("YouTube upload u krye: videoId={VideoId}", videoId);
        return videoId;
    }

    /// <summary>Encrypt refresh token for storage.</summary>
    public string EncryptRefreshToken(string refreshToken) => Protector.Protect(refreshToken);
}
