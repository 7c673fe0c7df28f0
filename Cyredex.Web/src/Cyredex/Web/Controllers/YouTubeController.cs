/*
 * Links a signed-in user's YouTube account through the OAuth authorization-code flow and uploads
 * finished video requests to it. Connect stores a return video id and a random state in the
 * session, then redirects to the consent screen. Callback checks that state, exchanges the code
 * for tokens, looks up the channel and inserts or updates the user's credential row with the
 * encrypted refresh token. Upload resolves the request's output file under wwwroot, builds
 * length-bounded metadata, hands the file to the YouTube service and records the returned id.
 * Outcomes reach the user through TempData and redirects, or through JSON for AJAX uploads.
 */
using Cyredex.Application.Interfaces;
using Cyredex.Infrastructure.External;
using Cyredex.Infrastructure.Persistence;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json.Serialization;

namespace Cyredex.Web.Controllers;

/// <summary>
/// OAuth flow i thjeshtë per YouTube.
///
/// Hapat:
/// 1. /YouTube/Connect → redirect te Google OAuth consent
/// 2. /YouTube/Callback?code=... → ruaj refresh token
/// 3. /YouTube/Upload (POST) → upload video te YouTube si private
/// </summary>
[Authorize]
public class YouTubeController(
    AppDbContext dbContext,
    IYouTubeService youTubeService,
    IConfiguration configuration,
    IHttpClientFactory httpClientFactory,
    ILogger<YouTubeController> logger) : Controller
{
    /// <summary>
    /// These defaults apply only when the matching YouTube:TokenEndpoint and
    /// YouTube:ChannelEndpoint settings are absent.
    /// </summary>
    private const string TokenEndpoint = "https://oauth2.googleapis.com/token";
    private const string ChannelEndpoint = "https://www.googleapis.com/youtube/v3/channels?part=snippet&mine=true";
    // The channel lookup (channels?mine=true) needs a read scope; youtube.upload alone is refused.
    private const string Scope = "https://www.googleapis.com/auth/youtube.upload https://www.googleapis.com/auth/youtube.readonly";

    /// <summary>
    /// Built as an absolute URL with the current request scheme. Connect and ExchangeCodeAsync must
    /// produce the same value, because the token request's redirect_uri has to match the one used
    /// in the authorization request.
    /// </summary>
    private string RedirectUri => Url.Action(nameof(Callback), "YouTube", null, Request.Scheme)!;

    /// <summary>
    /// Hapi 1: shkon te Google OAuth consent screen.
    /// </summary>
    [HttpGet]
    public IActionResult Connect([FromQuery] int returnVideoId)
    {
        var clientId = configuration["YouTube:ClientId"];
        if (string.IsNullOrWhiteSpace(clientId))
        {
            TempData["Error"] = "YouTube nuk është konfiguruar nga administratori.";
            return RedirectToAction("Status", "Video", new { id = returnVideoId });
        }

        // Ruaj videoId si state per ta rifreskuar pas callback
        HttpContext.Session.SetInt32("yt_return_video_id", returnVideoId);

        // 32 random bytes become 64 hex characters. Keeping the value in the session lets Callback
        // tie the returning redirect to the session that started it.
        var state = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        HttpContext.Session.SetString("yt_oauth_state", state);

        // access_type=offline asks for a refresh token, and prompt=consent forces the consent
        // screen so a refresh token is issued on reconnects too. Callback treats a response
        // without one as a failure.
        var authUrl = (configuration["YouTube:AuthorizeUrl"] ?? "https://accounts.google.com/o/oauth2/v2/auth") +
                      $"?client_id={Uri.EscapeDataString(clientId!)}" +
                      $"&redirect_uri={Uri.EscapeDataString(RedirectUri)}" +
                      $"&response_type=code" +
                      $"&scope={Uri.EscapeDataString(Scope)}" +
                      $"&access_type=offline" +
                      $"&prompt=consent" +
                      $"&state={Uri.EscapeDataString(state)}";

        return Redirect(authUrl);
    }

    /// <summary>
    /// Hapi 2: Google kthen kodin, e shkembejme me access/refresh token.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> Callback(
        [FromQuery] string? code,
        [FromQuery] string? error,
        CancellationToken ct)
    {
        // Falls back to 0 when the session holds no id, and 0 sends every redirect below to
        // MyVideos instead of a Status page.
        var returnVideoId = HttpContext.Session.GetInt32("yt_return_video_id") ?? 0;

        if (!string.IsNullOrEmpty(error))
        {
            TempData["Error"] = "YouTube autorizimi u refuzua: " + error;
            return returnVideoId > 0
                ? RedirectToAction("Status", "Video", new { id = returnVideoId })
                : RedirectToAction("MyVideos", "Video");
        }

        if (string.IsNullOrEmpty(code))
        {
            TempData["Error"] = "Kodi i autorizimit mungon.";
            return RedirectToAction("MyVideos", "Video");
        }

        // The state is removed before it is compared, so each value works only once, and a
        // replayed callback finds nothing to match. The error and missing-code paths return
        // earlier and leave it in the session. FixedTimeEquals returns false for inputs of
        // different lengths.
        var expectedState = HttpContext.Session.GetString("yt_oauth_state");
        HttpContext.Session.Remove("yt_oauth_state");
        string? receivedState = Request.Query["state"];
        if (string.IsNullOrEmpty(expectedState)
            || string.IsNullOrEmpty(receivedState)
            || !CryptographicOperations.FixedTimeEquals(
                System.Text.Encoding.UTF8.GetBytes(expectedState),
                System.Text.Encoding.UTF8.GetBytes(receivedState)))
        {
            TempData["Error"] = "Kërkesa e autorizimit nuk është e vlefshme. Provo përsëri.";
            return returnVideoId > 0
                ? RedirectToAction("Status", "Video", new { id = returnVideoId })
                : RedirectToAction("MyVideos", "Video");
        }

        // The ! operators only silence nullability warnings. The values are posted exactly as
        // read.
        var clientId = configuration["YouTube:ClientId"];
        var clientSecret = configuration["YouTube:ClientSecret"];
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;

        // Exchange code → tokens
        var tokenResponse = await ExchangeCodeAsync(code, clientId!, clientSecret!, ct);
        // Null covers two cases: a non-2xx exchange, for which ExchangeCodeAsync returns null, and
        // a successful response that carried no refresh_token.
        if (tokenResponse?.RefreshToken == null)
        {
            TempData["Error"] = "Nuk u mor refresh token nga Google. Provo përsëri.";
            return returnVideoId > 0
                ? RedirectToAction("Status", "Video", new { id = returnVideoId })
                : RedirectToAction("MyVideos", "Video");
        }

        // Merr channel info
        var (channelId, channelTitle) = await GetChannelInfoAsync(tokenResponse.AccessToken, ct);

        // Ruaj encrypted refresh token
        var uploadService = (YouTubeUploadService)youTubeService;
        // The cast above requires the registered IYouTubeService to be a YouTubeUploadService and
        // throws InvalidCastException otherwise. Only the encrypted form of the token is stored.
        var encrypted = uploadService.EncryptRefreshToken(tokenResponse.RefreshToken);

        // Reconnecting overwrites the token, channel and time on the row found for this user
        // rather than adding another row.
        var existing = await dbContext.YouTubeCredentials.FirstOrDefaultAsync(c => c.UserId == userId, ct);
        if (existing is null)
        {
            dbContext.YouTubeCredentials.Add(new Domain.Entities.YouTubeCredential
            {
                UserId = userId,
                EncryptedRefreshToken = encrypted,
                ChannelId = channelId,
                ChannelTitle = channelTitle,
                ConnectedAt = DateTime.UtcNow
            });
        }
        else
        {
            existing.EncryptedRefreshToken = encrypted;
            existing.ChannelId = channelId;
            existing.ChannelTitle = channelTitle;
            existing.ConnectedAt = DateTime.UtcNow;
        }

        // The insert or update is saved in this single call, and only after the token and channel
        // lookups have finished.
        await dbContext.SaveChangesAsync(ct);

        logger.LogInformation("YouTube u lidh për userId={UserId}, channel={Channel}", userId, channelTitle);
        // If the channel lookup failed, both values are null and the message ends right after the
        // colon.
        TempData["Success"] = "YouTube u lidh me sukses: " + (channelTitle ?? channelId);

        return returnVideoId > 0
            ? RedirectToAction("Status", "Video", new { id = returnVideoId })
            : RedirectToAction("MyVideos", "Video");
    }

    /// <summary>
    /// Hapi 3: upload video te YouTube si private.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Upload(
        [FromForm] int videoRequestId,
        [FromForm] string? title,
        [FromForm] string? description,
        CancellationToken ct)
    {
        // When this header is set, every outcome except 404 is returned as JSON. Otherwise it goes
        // to TempData followed by a redirect.
        var isAjax = Request.Headers.XRequestedWith == "XMLHttpRequest";
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        // Filtering on both Id and UserId means a request owned by another user looks the same as
        // a missing one and gets 404.
        var videoReq = await dbContext.VideoRequests
            .FirstOrDefaultAsync(v => v.Id == videoRequestId && v.UserId == userId, ct);

        if (videoReq is null)
        {
            return NotFound();
        }

        // An empty OutputFilePath means rendering has not produced a file yet, so nothing is
        // uploaded.
        if (string.IsNullOrEmpty(videoReq.OutputFilePath))
        {
            if (isAjax)
            {
                return Json(new { success = false, message = "Video nuk është e gatshme akoma." });
            }
            TempData["Error"] = "Video nuk është e gatshme akoma.";
            return RedirectToAction("Status", "Video", new { id = videoRequestId });
        }

        // Leading slashes are trimmed because Path.Combine discards earlier segments when a later
        // one is rooted. For example, "/out/a.mp4" maps to <current dir>/wwwroot/out/a.mp4 with
        // the platform separator. This relies on the current directory being the app's root.
        var fullPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", videoReq.OutputFilePath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        if (!System.IO.File.Exists(fullPath))
        {
            if (isAjax)
            {
                return Json(new { success = false, message = "Skedari i videos nuk u gjet." });
            }
            TempData["Error"] = "Skedari i videos nuk u gjet.";
            return RedirectToAction("Status", "Video", new { id = videoRequestId });
        }

        // Metadata default. YouTube i kufizon title/description limits, kshtu qe i shkurtojme.
        var rangeStr = videoReq.AyahNumberEnd.HasValue && videoReq.AyahNumberEnd != videoReq.AyahNumber
            ? $"{videoReq.AyahNumber}-{videoReq.AyahNumberEnd}"
            : $"{videoReq.AyahNumber}";

        // A range is shown only when the end ayah differs from the start. Surah 2, ayahs 255–257
        // gives "Sure 2:255-257 | Cyredex", while 255 alone gives "Sure 2:255 | Cyredex".
        var safeTitle = NormalizeMeta(title, 100)
            ?? $"Sure {videoReq.SurahNumber}:{rangeStr} | Cyredex";

        // A description that is null or only whitespace falls back to generated text. For surah 2,
        // ayah 255, the fallback begins "Ajet Kuranor - Sure 2, Ajet 255", then a blank line and
        // the app line. User text is cut at 4500 characters.
        var safeDescription = NormalizeMeta(description, 4500)
            ?? $"Ajet Kuranor - Sure {videoReq.SurahNumber}, Ajet {rangeStr}\n\nGjeneruar me aplikacionin Cyredex";

        try
        {
            // The upload and the later YoutubeVideoId update share this try block. An exception
            // from either one is logged and shown to the user with its message.
            var videoId = await youTubeService.UploadVideoAsync(
                userId,
                fullPath,
                safeTitle,
                safeDescription,
                ct);

            // Update video request me YouTube ID
            await dbContext.VideoRequests
                .Where(v => v.Id == videoRequestId)
                .ExecuteUpdateAsync(s => s.SetProperty(v => v.YoutubeVideoId, videoId), ct);

            logger.LogInformation("Video {RequestId} u postua ne YouTube: {VideoId}", videoRequestId, videoId);

            if (isAjax)
            {
                return Json(new { success = true, videoId });
            }

            TempData["Success"] = "Video u postua në YouTube me sukses!";
        }
        catch (Exception ex)
        {
            // The raw exception message is passed to the user in both the JSON and the TempData
            // paths.
            logger.LogError(ex, "YouTube upload deshtoi per requestId={RequestId}", videoRequestId);
            if (isAjax)
            {
                return Json(new { success = false, message = "YouTube upload dështoi: " + ex.Message });
            }
            TempData["Error"] = "YouTube upload dështoi: " + ex.Message;
        }

        // Both non-AJAX success and non-AJAX failure end on the request's Status page.
        return RedirectToAction("Status", "Video", new { id = videoRequestId });
    }

    /// <summary>
    /// Trims the input and returns null for null, empty or whitespace-only text so callers use
    /// their default. Longer text is cut by UTF-16 character count, so "  abcd " with maxLength 2
    /// gives "ab".
    /// </summary>
    private static string? NormalizeMeta(string? value, int maxLength)
    {
        var normalized = (value ?? string.Empty).Trim();
        if (normalized.Length == 0)
        {
            return null;
        }

        return normalized.Length <= maxLength
            ? normalized
            : normalized[..maxLength];
    }

    /// <summary>
    /// Shkeput YouTube account → fshi refresh token.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Disconnect(CancellationToken ct)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;

        // ExecuteDeleteAsync issues one DELETE without loading entities, removing every credential
        // row for the user. When no row exists, nothing is deleted and the success message is
        // still shown.
        await dbContext.YouTubeCredentials
            .Where(c => c.UserId == userId)
            .ExecuteDeleteAsync(ct);

        TempData["Success"] = "YouTube u shkëput me sukses.";
        return RedirectToAction("MyVideos", "Video");
    }

    // ---------- Helper methods ----------

    private async Task<GoogleTokenResponse?> ExchangeCodeAsync(string code, string clientId, string clientSecret, CancellationToken ct)
    {
        // Sends a standard authorization_code grant as a form body. redirect_uri must equal the
        // value Connect sent.
        var client = httpClientFactory.CreateClient();
        var form = new Dictionary<string, string>
        {
            ["code"] = code,
            ["client_id"] = clientId,
            ["client_secret"] = clientSecret,
            ["redirect_uri"] = RedirectUri,
            ["grant_type"] = "authorization_code"
        };

        // The body is read before the status is checked so that Google's error text can be logged
        // on failure.
        using var response = await client.PostAsync(configuration["YouTube:TokenEndpoint"] ?? TokenEndpoint, new FormUrlEncodedContent(form), ct);
        var body = await response.Content.ReadAsStringAsync(ct);

        if (!response.IsSuccessStatusCode)
        {
            logger.LogError("Google token exchange deshtoi: {Status} {Body}", response.StatusCode, body);
            return null;
        }

        // Fields are mapped through the record's JsonPropertyName attributes. A successful body
        // without refresh_token gives RefreshToken null, which Callback rejects.
        return System.Text.Json.JsonSerializer.Deserialize<GoogleTokenResponse>(body);
    }

    /// <summary>
    /// The status code is not checked. An error body normally has no "items", so GetProperty throws
    /// and the catch returns (null, null). Any such failure still lets Callback save the
    /// credential, with null channel fields.
    /// </summary>
    private async Task<(string? ChannelId, string? ChannelTitle)> GetChannelInfoAsync(string accessToken, CancellationToken ct)
    {
        try
        {
            var client = httpClientFactory.CreateClient();
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);

            using var response = await client.GetAsync(configuration["YouTube:ChannelEndpoint"] ?? ChannelEndpoint, ct);
            var body = await response.Content.ReadAsStringAsync(ct);

            using var doc = System.Text.Json.JsonDocument.Parse(body);
            var items = doc.RootElement.GetProperty("items");
            if (items.GetArrayLength() == 0)
            {
                return (null, null);
            }

            // Only the first channel in the list is used when the account has several.
            var first = items[0];
            return (
                first.GetProperty("id").GetString(),
                first.GetProperty("snippet").GetProperty("title").GetString());
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Nuk u mor info kanali YouTube");
            return (null, null);
        }
    }

    /// <summary>
    /// Only these three snake_case fields are read from the token JSON, and any others are ignored.
    /// </summary>
    private record GoogleTokenResponse(
        [property: JsonPropertyName("access_token")] string AccessToken,
        [property: JsonPropertyName("refresh_token")] string? RefreshToken,
        [property: JsonPropertyName("expires_in")] int ExpiresIn);
}
