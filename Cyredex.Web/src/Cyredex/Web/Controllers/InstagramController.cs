/*
 * Connects a signed-in user's Instagram account to the app and posts finished videos as Reels. A
 * user can connect in two ways. In the redirect flow, Connect stores a random state and a return
 * video id in session; Callback checks that state, trades the code for a short-lived and then a
 * long-lived token, reads the account id and username, and upserts one encrypted
 * InstagramCredential for the user. In the manual flow, ConnectManual takes a pasted token and
 * checks it against the /me endpoint before saving it the same way. Post hands a public video URL
 * and caption to IInstagramService, and Disconnect deletes the stored credential.
 */
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Infrastructure.Persistence;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cyredex.Web.Controllers;

/// <summary>
/// Menaxhon OAuth flow për Instagram Login API (business login for instagram).
/// Callback bëhet me server-side code exchange — secret nuk dërgohet në browser.
/// </summary>
[Authorize]
public class InstagramController : Controller
{
    private readonly AppDbContext _dbContext;
    private readonly IInstagramService _instagramService;
    private readonly IConfiguration _configuration;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<InstagramController> _logger;

    /// <summary>
    /// Default endpoints; each one is replaced when the matching Instagram:* configuration key is
    /// set.
    /// </summary>
    private const string AuthorizeUrl = "https://api.instagram.com/oauth/authorize";
    private const string TokenUrl = "https://api.instagram.com/oauth/access_token";
    private const string LongLivedUrl = "https://graph.instagram.com/access_token";
    /// <summary>
    /// This URL already carries a query string, so GetUserInfoAsync appends the token with '&amp;';
    /// an override in configuration must also contain '?'.
    /// </summary>
    private const string MeUrl = "https://graph.instagram.com/me?fields=id,username";
    private const string Scope = "instagram_basic,instagram_content_publish";

    public InstagramController(
        AppDbContext dbContext,
        IInstagramService instagramService,
        IConfiguration configuration,
        IHttpClientFactory httpClientFactory,
        ILogger<InstagramController> logger)
    {
        _dbContext = dbContext;
        _instagramService = instagramService;
        _configuration = configuration;
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    /// <summary>
    /// Absolute URL of Callback, built from the current request's scheme and host. Connect and the
    /// code exchange in Callback each compute it, so the two values agree only when both requests
    /// arrive on the same scheme and host.
    /// </summary>
    private string RedirectUri => Url.Action("Callback", "Instagram", null, Request.Scheme)!;

    // ── Connect ───────────────────────────────────────────────────────────────

    /// <summary>Redirect njerëzit te Instagram për autorizim.</summary>
    [HttpGet]
    public IActionResult Connect([FromQuery] int returnVideoId)
    {
        var appId = _configuration["Instagram:AppId"];
        // With no AppId configured the flow cannot start, so the user is sent back with an error
        // instead of being redirected to Instagram.
        if (string.IsNullOrWhiteSpace(appId))
        {
            TempData["Error"] = "Instagram nuk është konfiguruar nga administratori.";
            // A returnVideoId above 0 returns to that video's status page; 0 or a negative value
            // falls back to the video list.
            return returnVideoId > 0
                ? RedirectToAction("Status", "Video", new { id = returnVideoId })
                : RedirectToAction("MyVideos", "Video");
        }

        // Ruaj returnVideoId në session që callback ta mbajë mend
        HttpContext.Session.SetInt32("ig_return_video_id", returnVideoId);

        // Parametri state lidh callback-un me këtë session
        var state = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        // 32 random bytes give a 64-character hex state; Callback compares it with the value
        // Instagram echoes back.
        HttpContext.Session.SetString("ig_oauth_state", state);

        var authUrl = $"{_configuration["Instagram:AuthorizeUrl"] ?? AuthorizeUrl}" +
                      $"?client_id={Uri.EscapeDataString(appId)}" +
                      $"&redirect_uri={Uri.EscapeDataString(RedirectUri)}" +
                      $"&scope={Uri.EscapeDataString(Scope)}" +
                      $"&response_type=code" +
                      $"&state={Uri.EscapeDataString(state)}";

        return Redirect(authUrl);
    }

    // ── Callback ──────────────────────────────────────────────────────────────

    /// <summary>
    /// Instagram kthen këtu me ?code=... Shkëmbim server-side → access token → ruaj enkriptu.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> Callback(
        [FromQuery] string? code,
        [FromQuery] string? error,
        CancellationToken ct)
    {
        // Read before the state check so the redirect target is known; if the session has expired,
        // it becomes 0 and the user lands on the video list.
        var returnVideoId = HttpContext.Session.GetInt32("ig_return_video_id") ?? 0;

        var expectedState = HttpContext.Session.GetString("ig_oauth_state");
        // The state is removed before it is compared, so each state works once; a replayed or
        // repeated callback finds no expected value and fails.
        HttpContext.Session.Remove("ig_oauth_state");
        string? receivedState = Request.Query["state"];
        if (!StateMatches(expectedState, receivedState))
        {
            TempData["Error"] = "Instagram: autorizimi nuk është i vlefshëm. Provo sërish.";
            return RedirectToAction("MyVideos", "Video");
        }

        // A denial from Instagram is reported only after the state matched, so an error parameter
        // on a request this session did not start is not shown.
        if (!string.IsNullOrEmpty(error))
        {
            TempData["Error"] = "Instagram autorizimi u refuzua: " + error;
            return Redirect(returnVideoId > 0
                ? Url.Action("Status", "Video", new { id = returnVideoId })!
                : Url.Action("MyVideos", "Video")!);
        }

        if (string.IsNullOrEmpty(code))
        {
            TempData["Error"] = "Kodi i autorizimit mungon.";
            return RedirectToAction("MyVideos", "Video");
        }

        // Null-forgiving reads: Connect already refused to start without AppId, and AppSecret is
        // assumed to be configured alongside it.
        var appId = _configuration["Instagram:AppId"]!;
        var appSecret = _configuration["Instagram:AppSecret"]!;
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;

        // Shkëmbejë code → short-lived access token
        var shortToken = await ExchangeCodeAsync(code, appId, appSecret, ct);
        if (shortToken is null)
        {
            TempData["Error"] = "Instagram: shkëmbimi i kodit dështoi. Provo sërish.";
            return Redirect(returnVideoId > 0
                ? Url.Action("Status", "Video", new { id = returnVideoId })!
                : Url.Action("MyVideos", "Video")!);
        }

        // Shkëmbejë short-lived → long-lived (60 ditë)
        var longToken = await ExchangeForLongLivedAsync(shortToken, appSecret, ct);
        if (longToken is null)
        {
            TempData["Error"] = "Instagram: nuk u mor long-lived token. Provo sërish.";
            return Redirect(returnVideoId > 0
                ? Url.Action("Status", "Video", new { id = returnVideoId })!
                : Url.Action("MyVideos", "Video")!);
        }

        // Merr user info
        var (igUserId, igUsername) = await GetUserInfoAsync(longToken.AccessToken, ct);

        // Ruaj enkriptu në DB — follow upsert pattern i projektit
        var encrypted = _instagramService.EncryptAccessToken(longToken.AccessToken);
        // A missing or non-positive expires_in falls back to 5,184,000 seconds, which is 60 days;
        // for example, expires_in 0 gives now plus 60 days, while 5,183,944 gives that many
        // seconds from now.
        var expiresAt = DateTime.UtcNow.AddSeconds(
            longToken.ExpiresIn > 0 ? longToken.ExpiresIn : 5_184_000L);// 60 ditë default

        // CancellationToken.None is used for the lookup and the save, so a tokens-already-obtained
        // connection is still stored if the browser drops the request.
        var existing = await _dbContext.InstagramCredentials
            .FirstOrDefaultAsync(c => c.UserId == userId, CancellationToken.None);

        // Upsert keyed by UserId: a new user gets a row, and an existing row is overwritten in
        // place, so each user keeps at most one credential through this path.
        if (existing is null)
        {
            _dbContext.InstagramCredentials.Add(new InstagramCredential
            {
                UserId = userId,
                EncryptedAccessToken = encrypted,
                InstagramUserId = igUserId ?? string.Empty,
                InstagramUsername = igUsername,
                ExpiresAt = expiresAt,
                ConnectedAt = DateTime.UtcNow
            });
        }
        else
        {
            existing.EncryptedAccessToken = encrypted;
            // On update, a null id or username from /me keeps the stored value, whereas on insert
            // a null id becomes an empty string.
            existing.InstagramUserId = igUserId ?? existing.InstagramUserId;
            existing.InstagramUsername = igUsername ?? existing.InstagramUsername;
            existing.ExpiresAt = expiresAt;
            existing.ConnectedAt = DateTime.UtcNow;
        }

        await _dbContext.SaveChangesAsync(CancellationToken.None);

        _logger.LogInformation("Instagram u lidh: userId={UserId}, ig={IgUser}", userId, igUsername);
        // Shows the username, or the numeric id when no username came back.
        TempData["Success"] = "Instagram u lidh me sukses: @" + (igUsername ?? igUserId);

        return Redirect(returnVideoId > 0
            ? Url.Action("Status", "Video", new { id = returnVideoId })!
            : Url.Action("MyVideos", "Video")!);
    }

    // ── Post Reel ─────────────────────────────────────────────────────────────

    /// <summary>Poston video-n si Reel në Instagram të përdoruesit.</summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Post([FromForm] int videoRequestId, CancellationToken ct)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;

        // Filtering on both Id and UserId means a video owned by someone else yields 404, the same
        // as a missing one.
        var video = await _dbContext.VideoRequests.AsNoTracking()
            .FirstOrDefaultAsync(v => v.Id == videoRequestId && v.UserId == userId, ct);

        if (video is null) return NotFound();

        // OutputFilePath is set only once rendering has finished, so an empty value means there is
        // nothing to post yet.
        if (string.IsNullOrEmpty(video.OutputFilePath))
        {
            TempData["Error"] = "Video nuk është e gatshme akoma.";
            return RedirectToAction("Status", "Video", new { id = videoRequestId });
        }

        // Ndërto URL absolute publike — Instagram duhet të shkarkojë nga e jashta
        var scheme = Request.Scheme;
        var host = Request.Host.ToString();
        var baseUrl = $"{scheme}://{host}";
        var videoUrl = baseUrl + video.OutputFilePath;

        // Example: AyahNumber 5 with AyahNumberEnd null or 5 gives "5"; with AyahNumberEnd 9 it
        // gives "5-9".
        var ayahRange = video.AyahNumberEnd == null || video.AyahNumberEnd == video.AyahNumber
            ? $"{video.AyahNumber}"
            : $"{video.AyahNumber}-{video.AyahNumberEnd}";

        // The caption has an Arabic-script line and a Latin-script line carrying the same surah
        // and ayah numbers, followed by hashtags.
        var caption = $"سورة {video.SurahNumber} : {ayahRange}\n\n" +
                      $"Sure {video.SurahNumber}, Ajet {ayahRange}\n\n" +
                      "#Kuran #Islam #Cyredex #QuranDaily";
        try
        {
            string mediaId = await _instagramService.PostReelAsync(userId, videoUrl, caption, ct);

            // The video was loaded with AsNoTracking, so the media id is written with a direct
            // UPDATE instead of through the change tracker.
            await _dbContext.VideoRequests
                .Where(v => v.Id == videoRequestId)
                .ExecuteUpdateAsync(s => s
                    .SetProperty(v => v.InstagramMediaId, mediaId), ct);

            TempData["Success"] = "Reel u postua në Instagram me sukses!";
            _logger.LogInformation("Instagram Reel u postua: requestId={Id}, mediaId={MediaId}", videoRequestId, mediaId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Instagram post dështoi: requestId={Id}", videoRequestId);
            // Any failure, whether from the service or the update, is logged and shown to the
            // user. The message is cut to at most 200 characters, and the range slice also works
            // for shorter messages.
            TempData["Error"] = "Instagram post dështoi: " + ex.Message[..Math.Min(ex.Message.Length, 200)];
        }

        return RedirectToAction("Status", "Video", new { id = videoRequestId });
    }

    // ── ConnectManual ────────────────────────────────────────────────────────

    /// <summary>Forma për token manual — solution 100% API-based, zero browser OAuth.</summary>
    [HttpGet]
    public IActionResult ConnectManual([FromQuery] int returnVideoId)
    {
        // Stored here so the POST handler knows where to return after the form is submitted.
        HttpContext.Session.SetInt32("ig_return_video_id", returnVideoId);
        return View();
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ConnectManual([FromForm] string? accessToken, CancellationToken ct)
    {
        var returnVideoId = HttpContext.Session.GetInt32("ig_return_video_id") ?? 0;

        if (string.IsNullOrWhiteSpace(accessToken))
        {
            ModelState.AddModelError("accessToken", "Token nuk mund të jetë bosh.");
            // Re-renders the form with the validation error; the return video id stays in session
            // for the next attempt.
            return View();
        }

        // Trimmed because pasted tokens often carry surrounding whitespace, which would make the
        // /me call fail.
        accessToken = accessToken.Trim();

        // Verifiko token-in duke thirrur /me
        var (igUserId, igUsername) = await GetUserInfoAsync(accessToken, ct);
        // GetUserInfoAsync returns null values both on a non-success response and on an exception,
        // so an empty id covers invalid, expired and unreachable cases alike.
        if (string.IsNullOrWhiteSpace(igUserId))
        {
            ModelState.AddModelError("accessToken", "Token i pavlefshëm ose i skaduar. Kontrollo dhe provo sërish.");
            return View();
        }

        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        var encrypted = _instagramService.EncryptAccessToken(accessToken);
        // The real lifetime of a pasted token is unknown, so a fixed 60 days from now is recorded.
        var expiresAt = DateTime.UtcNow.AddDays(60);// 60 ditë

        var existing = await _dbContext.InstagramCredentials
            .FirstOrDefaultAsync(c => c.UserId == userId, CancellationToken.None);

        if (existing is null)
        {
            _dbContext.InstagramCredentials.Add(new InstagramCredential
            {
                UserId = userId,
                EncryptedAccessToken = encrypted,
                InstagramUserId = igUserId,
                InstagramUsername = igUsername,
                ExpiresAt = expiresAt,
                ConnectedAt = DateTime.UtcNow
            });
        }
        else
        {
            existing.EncryptedAccessToken = encrypted;
            // Here igUserId is known to be non-empty, so it replaces the stored id directly; only
            // the username falls back to the old value.
            existing.InstagramUserId = igUserId;
            existing.InstagramUsername = igUsername ?? existing.InstagramUsername;
            existing.ExpiresAt = expiresAt;
            existing.ConnectedAt = DateTime.UtcNow;
        }

        await _dbContext.SaveChangesAsync(CancellationToken.None);
        _logger.LogInformation("Instagram (manual token) u lidh: userId={UserId}, ig=@{IgUser}", userId, igUsername);
        TempData["Success"] = "Instagram u lidh me sukses: @" + (igUsername ?? igUserId);

        return returnVideoId > 0
            ? RedirectToAction("Status", "Video", new { id = returnVideoId })
            : RedirectToAction("MyVideos", "Video");
    }

    // ── Disconnect ────────────────────────────────────────────────────────────

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Disconnect(CancellationToken ct)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        // Deletes every credential row for the user in one statement; with no row it does nothing,
        // and the success message is still shown.
        await _dbContext.InstagramCredentials
            .Where(c => c.UserId == userId)
            .ExecuteDeleteAsync(ct);

        TempData["Success"] = "Instagram u shkëput me sukses.";
        return RedirectToAction("MyVideos", "Video");
    }

    // ── Private helpers ───────────────────────────────────────────────────────

    private static bool StateMatches(string? expected, string? received)
    {
        // A missing session value or a missing query value never matches, even if both are empty.
        if (string.IsNullOrEmpty(expected) || string.IsNullOrEmpty(received))
            return false;

        // FixedTimeEquals takes the same time whichever byte differs, so response timing reveals
        // nothing about how much of the state was right; values of different lengths simply return
        // false.
        return CryptographicOperations.FixedTimeEquals(
            Encoding.UTF8.GetBytes(expected),
            Encoding.UTF8.GetBytes(received));
    }

    /// <summary>
    /// Trades the one-time code for a short-lived token with a form-encoded POST. The redirect_uri
    /// must equal the one sent by Connect. Returns null on a non-success status, a missing
    /// access_token, bad JSON or any exception, including cancellation.
    /// </summary>
    private async Task<string?> ExchangeCodeAsync(
        string code, string appId, string appSecret, CancellationToken ct)
    {
        try
        {
            var client = _httpClientFactory.CreateClient();
            var form = new Dictionary<string, string>
            {
                ["client_id"] = appId,
                ["client_secret"] = appSecret,
                ["grant_type"] = "authorization_code",
                ["redirect_uri"] = RedirectUri,
                ["code"] = code
            };

            using var resp = await client.PostAsync(_configuration["Instagram:TokenUrl"] ?? TokenUrl, new FormUrlEncodedContent(form), ct);
            var body = await resp.Content.ReadAsStringAsync(ct);

            if (!resp.IsSuccessStatusCode)
            {
                _logger.LogError("Instagram code exchange dështoi: {Status} {Body}", resp.StatusCode, body);
                return null;
            }

            using var doc = JsonDocument.Parse(body);
            // A JSON null token yields null, and a non-string value throws, which the catch turns
            // into null.
            return doc.RootElement.TryGetProperty("access_token", out var tokenEl)
                ? tokenEl.GetString()
                : null;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Instagram code exchange exception");
            return null;
        }
    }

    /// <summary>
    /// Exchanges the short-lived token for a long-lived one with a GET. Returns null on a
    /// non-success status, on any exception, or when the body is the JSON literal null.
    /// </summary>
    private async Task<LongLivedTokenResponse?> ExchangeForLongLivedAsync(
        string shortToken, string appSecret, CancellationToken ct)
    {
        try
        {
            var client = _httpClientFactory.CreateClient();
            var url = $"{_configuration["Instagram:LongLivedUrl"] ?? LongLivedUrl}?grant_type=ig_exchange_token" +
                      $"&client_secret={Uri.EscapeDataString(appSecret)}&access_token={Uri.EscapeDataString(shortToken)}";

            using var resp = await client.GetAsync(url, ct);
            var body = await resp.Content.ReadAsStringAsync(ct);

            if (!resp.IsSuccessStatusCode)
            {
                _logger.LogError("Instagram long-lived exchange dështoi: {Status} {Body}", resp.StatusCode, body);
                return null;
            }

            // A missing expires_in deserializes as 0, which Callback replaces with its 60-day
            // default.
            return JsonSerializer.Deserialize<LongLivedTokenResponse>(body);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Instagram long-lived exchange exception");
            return null;
        }
    }

    /// <summary>
    /// Calls /me to read the account id and username; ConnectManual also uses it to check that a
    /// pasted token works.
    /// </summary>
    private async Task<(string? UserId, string? Username)> GetUserInfoAsync(
        string accessToken, CancellationToken ct)
    {
        try
        {
            var client = _httpClientFactory.CreateClient();
            var url = $"{_configuration["Instagram:MeUrl"] ?? MeUrl}&access_token={Uri.EscapeDataString(accessToken)}";
            using var resp = await client.GetAsync(url, ct);
            var body = await resp.Content.ReadAsStringAsync(ct);

            if (!resp.IsSuccessStatusCode)
            {
                // A failed status is not logged; default gives a tuple whose two values are both
                // null.
                return default;
            }

            using var doc = JsonDocument.Parse(body);
            // GetString throws if id is not a JSON string, and the catch below then returns the
            // empty tuple.
            var id = doc.RootElement.TryGetProperty("id", out var idEl) ? idEl.GetString() : null;
            var username = doc.RootElement.TryGetProperty("username", out var unEl) ? unEl.GetString() : null;
            return (id, username);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Instagram user info nuk u mor");
            return default;
        }
    }

    // ── DTO records ───────────────────────────────────────────────────────────

    private record LongLivedTokenResponse(
        [property: JsonPropertyName("access_token")] string AccessToken,
        [property: JsonPropertyName("token_type")] string TokenType,
        [property: JsonPropertyName("expires_in")] long ExpiresIn
    );
}
