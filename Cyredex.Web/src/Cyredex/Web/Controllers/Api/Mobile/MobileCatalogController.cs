/*
 * Serves the mobile app's catalog over HTTP. It lists active reciters, the organization's and
 * shared backgrounds, and the organization's watermarks, searches Pexels stock media, imports
 * chosen items as backgrounds, and accepts watermark uploads. Every endpoint except the reciter
 * list first resolves the caller's organization through orgContext, then filters or stamps rows
 * with it. Search translates Albanian words to English, calls the search client, and flags results
 * the organization already holds by matching file names built from Pexels ids. Import fetches the
 * item again by id, streams it to a temporary file through a client that refuses non-public
 * addresses, optimizes it into wwwroot/backgrounds and registers or reactivates a BackgroundAsset
 * row.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Cyredex.Web.Controllers.Api.Mobile;

/// <summary>
/// Mobile catalog for the app's create flow: reciters, backgrounds,
/// stock media search and watermarks. Lives under a bearer-authenticated
/// controller so the app can hit it without a session cookie.
/// </summary>
[ApiController]
[Route("api/mobile/catalog")]
[Microsoft.AspNetCore.Authorization.Authorize(
    AuthenticationSchemes = "Identity.Bearer",
    Policy = "RequireVideoCreatorOrAbove")]
public class MobileCatalogController(
    AppDbContext dbContext,
    IBackgroundSearchClient searchClient,
    IVideoComposerService videoComposer,
    IConfiguration configuration,
    IWebHostEnvironment env,
    IHttpClientFactory httpClientFactory,
    ICurrentOrgContext orgContext,
    ILogger<MobileCatalogController> logger) : ControllerBase
{
    /// <summary>
    /// Recomputed from env.WebRootPath on each access; uploads go into a subfolder per user id,
    /// matching the /assets/watermarks/{userId}/{file} URLs returned by both watermark endpoints.
    /// </summary>
    private string WatermarkRoot => Path.Combine(env.WebRootPath, "assets", "watermarks");

    /// <summary>
    /// Sent to the search client as the per-page count for both videos and photos; the page number
    /// itself is passed through from the request unchanged.
    /// </summary>
    private const int PageSize = 24;
    /// <summary>
    /// 6 × 1024 × 1024 = 6,291,456 bytes, compared against the upload's declared length before
    /// anything is written to disk.
    /// </summary>
    private const long MaxLogoBytes = 6 * 1024 * 1024;

    // Albanian → English query translations.
    private static readonly Dictionary<string, string> QueryTranslations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["xhami"] = "mosque", ["xhamia"] = "mosque", ["xhamija"] = "mosque",
        ["natyrë"] = "nature", ["natyra"] = "nature", ["nature"] = "nature",
        ["mali"] = "mountain", ["male"] = "mountains", ["mal"] = "mountain",
        ["deti"] = "sea", ["det"] = "sea",
        ["oqeani"] = "ocean", ["qielli"] = "sky", ["qiell"] = "sky",
        ["retë"] = "clouds", ["re"] = "clouds", ["shi"] = "rain", ["shiu"] = "rain",
        ["borë"] = "snow", ["bora"] = "snow",
        ["pylli"] = "forest", ["pyll"] = "forest", ["lumi"] = "river", ["lum"] = "river",
        ["dielli"] = "sunset", ["perëndimi"] = "sunset", ["agimi"] = "sunrise",
        ["nata"] = "night sky", ["natë"] = "night sky",
        ["yjet"] = "stars", ["hëna"] = "moon",
        ["shkretëtira"] = "desert", ["shkretëtirë"] = "desert",
        ["qabja"] = "kaaba mecca", ["qabe"] = "kaaba mecca",
        ["meka"] = "mecca", ["medina"] = "medina mosque",
        ["kurani"] = "quran", ["kuran"] = "quran",
        ["lutje"] = "prayer islam", ["lutja"] = "prayer islam",
        ["ujëvara"] = "waterfall", ["ujëvarë"] = "waterfall",
    };

    // GET /api/mobile/catalog/reciters
    [HttpGet("reciters")]
    public async Task<IActionResult> GetReciters(CancellationToken ct)
    {
        // Read-only query; sorting happens in the database before the projection below.
        var recitersQuery = dbContext.Reciters.AsNoTracking()
            .Where(r => r.IsActive)
            .OrderBy(r => r.DisplayName);

        // The exposed id is the Code enum cast to int, not the row's key.
        var result = await recitersQuery
            .Select(r => new { id = (int)r.Code, displayName = r.DisplayName })
            .ToListAsync(ct);

        return Ok(result);
    }

    // GET /api/mobile/catalog/backgrounds
    [HttpGet("backgrounds")]
    public async Task<IActionResult> GetBackgrounds(CancellationToken ct)
    {
        var membership = await orgContext.GetMembershipAsync(ct);
        var organizationId = membership.OrganizationId;

        // Includes this organization's rows plus any row whose UserId is null, whatever its
        // organization; descending on a bool puts favorites first, then names sort alphabetically.
        var backgroundsQuery = dbContext.BackgroundAssets.AsNoTracking()
            .Where(b => b.IsActive && (
                b.OrganizationId == organizationId ||
                b.UserId == null))
            .OrderByDescending(b => b.IsFavorite)
            .ThenBy(b => b.DisplayName);

        var result = await backgroundsQuery
            .Select(b => new
            {
                id = b.Id,
                displayName = b.DisplayName,
                tag = b.Tag,
                isFavorite = b.IsFavorite,
            })
            .ToListAsync(ct);

        return Ok(result);
    }

    // GET /api/mobile/catalog/pexels/search
    [HttpGet("pexels/search")]
    public async Task<IActionResult> PexelsSearch(
        string query = "mosque",
        string type = "videos",
        int page = 1,
        int duration = 0,
        CancellationToken ct = default)
    {
        // Only these bucket values survive; anything else, such as 45 or the default 0, becomes 0,
        // which DurationRange maps to no bounds.
        duration = duration is 20 or 30 or 40 or 50 or 60 or 90 or 180 ? duration : 0;

        var apiKey = configuration["ExternalApis:Pexels:ApiKey"];
        // A missing key still returns 200 with success=false and an empty list, the same shape as
        // a failed search, so the app can show the message.
        if (string.IsNullOrWhiteSpace(apiKey))
            return Ok(new { success = false, message = "Pexels API key nuk është konfiguruar.", videos = Array.Empty<object>() });

        var membership = await orgContext.GetMembershipAsync(ct);
        var organizationId = membership.OrganizationId;

        // The default parameter only covers an absent query; a blank one also falls back to
        // "mosque" here before translation.
        var translated = TranslateQuery(string.IsNullOrWhiteSpace(query) ? "mosque" : query);

        // Exact, case-sensitive match; any other type value, including "Photos", runs a video
        // search.
        if (type == "photos")
            return await SearchPhotosAsync(translated, page, organizationId, ct);

        return await SearchVideosAsync(translated, page, duration, organizationId, ct);
    }

    private async Task<IActionResult> SearchVideosAsync(string query, int page, int duration, int organizationId, CancellationToken ct)
    {
        // Example: duration 90 gives min 61 and max 90; duration 0 passes null for both.
        var (min, max) = DurationRange(duration);
        var result = await searchClient.SearchVideosAsync(query, page, PageSize, min, max, ct);
        // A null result is treated as a failed search and reported with success=false rather than
        // an error status.
        if (result == null)
            return Ok(new { success = false, message = "Kërkimi dështoi. Provo sërish.", videos = Array.Empty<object>() });

        // Names of videos this organization already imported, without extension, e.g.
        // bg_pexels_123.mp4 becomes bg_pexels_123; photo names also start with bg_pexels_, so they
        // are excluded explicitly.
        var owned = await dbContext.BackgroundAssets.AsNoTracking()
            .Where(b => b.OrganizationId == organizationId && b.FileName.StartsWith("bg_pexels_") && !b.FileName.StartsWith("bg_pexels_photo_"))
            .Select(b => Path.GetFileNameWithoutExtension(b.FileName))
            .ToHashSetAsync(ct);

        var mapped = result.Videos
            .Select(v =>
            {
                // Null when the video has no mp4 file with a link; its url is then empty and the
                // Where below drops the item.
                var file = PickBestFile(v.VideoFiles);
                return new
                {
                    id = v.Id,
                    mediaType = "video",
                    thumbnail = v.Image,
                    url = file?.Link ?? string.Empty,
                    author = v.User.Name,
                    duration = v.Duration,
                    owned = owned.Contains($"bg_pexels_{v.Id}"),
                };
            })
            .Where(v => !string.IsNullOrEmpty(v.url))
            .ToList();

        // hasMore follows Pexels' next-page marker and the requested page is echoed back.
        return Ok(new { success = true, hasMore = result.NextPage != null, page, videos = mapped });
    }

    private async Task<IActionResult> SearchPhotosAsync(string query, int page, int organizationId, CancellationToken ct)
    {
        var result = await searchClient.SearchPhotosAsync(query, page, PageSize, ct);
        if (result == null)
            return Ok(new { success = false, message = "Kërkimi dështoi. Provo sërish.", videos = Array.Empty<object>() });

        // Photo names, e.g. bg_pexels_photo_55.jpg becomes bg_pexels_photo_55, matched against the
        // ids in this page of results.
        var owned = await dbContext.BackgroundAssets.AsNoTracking()
            .Where(b => b.OrganizationId == organizationId && b.FileName.StartsWith("bg_pexels_photo_"))
            .Select(b => Path.GetFileNameWithoutExtension(b.FileName))
            .ToHashSetAsync(ct);

        // The medium rendition serves as thumbnail and the original as download URL; duration is
        // fixed at 0 so items share the video shape.
        var mapped = result.Photos
            .Select(p => new
            {
                id = p.Id,
                mediaType = "photo",
                thumbnail = p.Src.Medium,
                url = p.Src.Original,
                author = p.Photographer,
                duration = 0,
                owned = owned.Contains($"bg_pexels_photo_{p.Id}"),
            })
            .Where(p => !string.IsNullOrEmpty(p.url))
            .ToList();

        // The list keeps the key "videos" even for photos, so the app parses both searches the
        // same way.
        return Ok(new { success = true, hasMore = result.NextPage != null, page, videos = mapped });
    }

    /// <summary>
    /// VideoUrl is only checked for being non-blank; the file actually downloaded comes from
    /// looking the id up again.
    /// </summary>
    public record DownloadPexelsVideoRequest(int VideoId, string VideoUrl, string AuthorName, string Query);

    // POST /api/mobile/catalog/pexels/download
    [HttpPost("pexels/download")]
    public async Task<IActionResult> PexelsDownload(
        [FromBody] DownloadPexelsVideoRequest model,
        CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(model.VideoUrl))
            return BadRequest(new { message = "URL mungon." });

        // The name depends only on the Pexels id, so one file on disk serves every organization
        // that imports the same video, while each gets its own row from RegisterAssetAsync.
        var fileName = $"bg_pexels_{model.VideoId}.mp4";
        var destPath = Path.Combine(env.WebRootPath, "backgrounds", fileName);

        // May be null when the token lacks the claim; it is stored as the new row's UserId.
        var userId = User.FindFirstValue(System.Security.Claims.ClaimTypes.NameIdentifier);
        var membership = await orgContext.GetMembershipAsync(ct);
        var organizationId = membership.OrganizationId;

        var displayName = "Pexels - " + model.AuthorName;

        // When the file already exists the download is skipped and only the database row is
        // created or reactivated.
        if (!System.IO.File.Exists(destPath))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(destPath)!);
            // The raw download lands beside the final file; the finally block removes it on every
            // path, including the BadRequest return inside the try.
            var rawPath = destPath + ".raw";
            try
            {
                // Resolve the download link from Pexels by id rather than using the posted URL.
                var video = await searchClient.GetVideoByIdAsync(model.VideoId, ct);
                // A null lookup and a video without a usable mp4 both lead to the BadRequest
                // below.
                var sourceUrl = video is null ? null : PickBestFile(video.VideoFiles)?.Link;
                if (string.IsNullOrEmpty(sourceUrl))
                    return BadRequest(new { message = $"Nuk u gjet video me id {model.VideoId} në Pexels." });
                await DownloadRawFileAsync(sourceUrl, rawPath, ct);
                // The composer reads the raw file and writes the optimized result to destPath.
                await videoComposer.OptimizeBackgroundAsync(rawPath, destPath, ct);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to download/optimize Pexels video {Id}", model.VideoId);
                // Removes partial output so a later request's Exists check does not take it as a
                // finished import.
                if (System.IO.File.Exists(destPath)) System.IO.File.Delete(destPath);
                // Only the first 120 characters of the exception message are returned; a shorter
                // message is sent whole.
                return StatusCode(500, new { message = "Shkarkimi dështoi: " + ex.Message.Substring(0, Math.Min(ex.Message.Length, 120)) });
            }
            finally
            {
                if (System.IO.File.Exists(rawPath)) System.IO.File.Delete(rawPath);
            }
        }

        // Runs both after a fresh download and when the file already existed; the search query
        // becomes the asset's tag.
        var asset = await RegisterAssetAsync(fileName, displayName, BackgroundType.Custom, userId, organizationId, model.Query, ct);
        return Ok(new
        {
            id = asset.Id,
            fileName,
            url = "/backgrounds/" + fileName,
            displayName = asset.DisplayName,
        });
    }

    public record DownloadPexelsPhotoRequest(int PhotoId, string PhotoUrl, string AuthorName, string Query);

    // POST /api/mobile/catalog/pexels/download-photo
    [HttpPost("pexels/download-photo")]
    public async Task<IActionResult> PexelsDownloadPhoto(
        [FromBody] DownloadPexelsPhotoRequest model,
        CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(model.PhotoUrl))
            return BadRequest(new { message = "URL mungon." });

        // Same id-based naming as videos, with a photo prefix and a .jpg extension.
        var fileName = $"bg_pexels_photo_{model.PhotoId}.jpg";
        var destPath = Path.Combine(env.WebRootPath, "backgrounds", fileName);

        var userId = User.FindFirstValue(System.Security.Claims.ClaimTypes.NameIdentifier);
        var membership = await orgContext.GetMembershipAsync(ct);
        var organizationId = membership.OrganizationId;

        var displayName = "Pexels Foto - " + model.AuthorName;

        if (!System.IO.File.Exists(destPath))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(destPath)!);
            var rawPath = destPath + ".raw";
            try
            {
                // Resolve the download link from Pexels by id rather than using the posted URL.
                var photo = await searchClient.GetPhotoByIdAsync(model.PhotoId, ct);
                // The null-conditional covers a null lookup; past this check photo and its
                // original URL are both present.
                if (string.IsNullOrEmpty(photo?.Src.Original))
                    return BadRequest(new { message = $"Nuk u gjet foto me id {model.PhotoId} në Pexels." });
                await DownloadRawFileAsync(photo.Src.Original, rawPath, ct);
                // Uses the composer's photo path rather than the video optimizer.
                await videoComposer.OptimizeBackgroundPhotoAsync(rawPath, destPath, ct);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to download/optimize Pexels photo {Id}", model.PhotoId);
                if (System.IO.File.Exists(destPath)) System.IO.File.Delete(destPath);
                return StatusCode(500, new { message = "Shkarkimi dështoi: " + ex.Message.Substring(0, Math.Min(ex.Message.Length, 120)) });
            }
            finally
            {
                if (System.IO.File.Exists(rawPath)) System.IO.File.Delete(rawPath);
            }
        }

        var asset = await RegisterAssetAsync(fileName, displayName, BackgroundType.Custom, userId, organizationId, model.Query, ct);
        return Ok(new
        {
            id = asset.Id,
            mediaType = "photo",
            fileName,
            url = "/backgrounds/" + fileName,
            displayName = asset.DisplayName,
        });
    }

    // GET /api/mobile/catalog/watermarks
    [HttpGet("watermarks")]
    public async Task<IActionResult> GetWatermarks(CancellationToken ct)
    {
        var membership = await orgContext.GetMembershipAsync(ct);
        var organizationId = membership.OrganizationId;

        // Only this organization's active watermarks, newest first.
        var watermarksQuery = dbContext.WatermarkAssets.AsNoTracking()
            .Where(w => w.OrganizationId == organizationId && w.IsActive)
            .OrderByDescending(w => w.CreatedAt);

        // Build the URL via string.Format inside the projection.
        var result = await watermarksQuery
            .Select(w => new
            {
                id = w.Id,
                displayName = w.DisplayName,
                url = string.Format("/assets/watermarks/{0}/{1}", w.UserId, w.FileName),
                isDefault = w.IsDefault,
                defaultPosition = w.DefaultPosition,
            })
            .ToListAsync(ct);

        return Ok(result);
    }

    // POST /api/mobile/catalog/watermarks
    // Multipart upload: "logo" field with a PNG/JPG/WebP. Returns the saved watermark
    // record so the picker can refresh and pre-select it.
    [HttpPost("watermarks")]
    public async Task<IActionResult> UploadWatermark(IFormFile logo, CancellationToken ct)
    {
        // A null or empty upload is rejected before the size check.
        if (logo == null || logo.Length == 0)
            return BadRequest(new { message = "Ju lutemi zgjidhni një skedar." });
        if (logo.Length > MaxLogoBytes)
            return BadRequest(new { message = "Skedari nuk mund të jetë më i madh se 6 MB." });

        // The extension comes from the client's file name and is lowercased, so ".PNG" and ".png"
        // are treated alike.
        var ext = Path.GetExtension(logo.FileName).ToLowerInvariant();
        if (ext != ".png" && ext != ".jpg" && ext != ".jpeg" && ext != ".webp")
            return BadRequest(new { message = "Lejohen vetëm PNG, JPG, WebP." });

        var userId = User.FindFirstValue(System.Security.Claims.ClaimTypes.NameIdentifier);

        var membership = await orgContext.GetMembershipAsync(ct);
        var organizationId = membership.OrganizationId;

        // CreateDirectory does nothing when the folder already exists.
        var userDir = Path.Combine(WatermarkRoot, userId!);
        Directory.CreateDirectory(userDir);

        // A random GUID in N format plus the checked extension, so the client's name never becomes
        // part of the path and two uploads never share a file.
        var storedName = $"{Guid.NewGuid():N}{ext}";
        var savePath = Path.Combine(userDir, storedName);
        // The stream is disposed before the row is saved, so the file is complete by the time the
        // record exists.
        await using (var stream = System.IO.File.Create(savePath))
        {
            await logo.CopyToAsync(stream, ct);
        }

        // Display name is the client's name without its extension; a blank result falls back to
        // "Watermark".
        var displayName = Path.GetFileNameWithoutExtension(logo.FileName);
        var watermark = new WatermarkAsset
        {
            UserId = userId!,
            OrganizationId = organizationId,
            FileName = storedName,
            OriginalFileName = Path.GetFileName(logo.FileName),
            DisplayName = string.IsNullOrWhiteSpace(displayName) ? "Watermark" : displayName,
            IsActive = true,
            CreatedAt = DateTime.UtcNow,
        };

        dbContext.WatermarkAssets.Add(watermark);
        // The generated Id is available after saving and is returned so the picker can select the
        // new entry.
        await dbContext.SaveChangesAsync(ct);

        return Ok(new
        {
            id = watermark.Id,
            displayName = watermark.DisplayName,
            url = "/assets/watermarks/" + userId + "/" + watermark.FileName,
        });
    }


    // ----- helpers ------------------

    private static (int? Min, int? Max) DurationRange(int bucket) => bucket switch
    {
        20 => (5, 20),
        30 => (21, 30),
        40 => (31, 40),
        50 => (41, 50),
        60 => (51, 60),
        90 => (61, 90),
        180 => (91, 300),
        _ => (null, null),
    };

    private static string TranslateQuery(string query)
    {
        // Splits on spaces, trimming and dropping empty entries; e.g. "  mali  xhamia " becomes
        // "mountain mosque", unknown words stay as typed and multi-word values such as "night sky"
        // are inserted whole.
        var words = query.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var translated = words.Select(w => QueryTranslations.GetValueOrDefault(w, w));
        return string.Join(' ', translated);
    }

    /// <summary>
    /// Returns null when no entry is an mp4 with a link.
    /// </summary>
    private static PexelsVideoFile? PickBestFile(List<PexelsVideoFile> files)
    {
        var mp4 = files.Where(f => f.FileType == "video/mp4" && !string.IsNullOrEmpty(f.Link)).ToList();
        if (mp4.Count == 0) return null;
        // Prefer the smallest HD file; otherwise the largest standard-definition file; otherwise the smallest overall.
        var hd = mp4.Where(f => f.Quality == "hd").OrderBy(f => (f.Width ?? 9999) * (f.Height ?? 9999)).FirstOrDefault();
        // Missing dimensions count as 9999 in ascending sorts and 0 in the descending one, so
        // unknown sizes sort last; e.g. HD files of 1280×720 and 1920×1080 yield 1280×720, since
        // 921,600 < 2,073,600.
        if (hd != null) return hd;
        var sd = mp4.Where(f => f.Quality == "sd").OrderByDescending(f => (f.Width ?? 0) * (f.Height ?? 0)).FirstOrDefault();
        return sd ?? mp4.OrderBy(f => (f.Width ?? 9999) * (f.Height ?? 9999)).FirstOrDefault();
    }

    private async Task DownloadRawFileAsync(string url, string destPath, CancellationToken ct)
    {
        // Only absolute http or https URLs pass; the exception reaches the caller's catch and
        // becomes a 500 response.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) ||
            (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
            throw new InvalidOperationException("URL e pavlefshme.");

        // A new handler for each download, whose connect callback chooses the address the socket
        // actually uses.
        using var handler = new SocketsHttpHandler { ConnectCallback = ConnectPublicAsync };
        using var httpClient = new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(5) };
        // ResponseHeadersRead lets the body stream straight to disk instead of being buffered in
        // memory first.
        using var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, ct);
        // A non-success status throws, which the caller turns into a 500 response.
        response.EnsureSuccessStatusCode();
        await using var stream = await response.Content.ReadAsStreamAsync(ct);
        await using var file = System.IO.File.Create(destPath);
        await stream.CopyToAsync(file, ct);
    }

    private static async ValueTask<Stream> ConnectPublicAsync(SocketsHttpConnectionContext context, CancellationToken ct)
    {
        // The host is resolved here, so the address that was checked is the same one connected to.
        var addresses = await Dns.GetHostAddressesAsync(context.DnsEndPoint.Host, ct);
        // Takes the first resolved address that passes IsPublicAddress; if none passes, the
        // request fails before any socket is opened.
        var address = addresses.FirstOrDefault(IsPublicAddress)
            ?? throw new HttpRequestException("Adresa e hostit nuk lejohet.");
        // NoDelay disables Nagle batching of small writes.
        var socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
        try
        {
            await socket.ConnectAsync(new IPEndPoint(address, context.DnsEndPoint.Port), ct);
            // ownsSocket: true means disposing the stream also closes the socket.
            return new NetworkStream(socket, ownsSocket: true);
        }
        catch
        {
            // A socket that failed to connect is disposed here because no stream took ownership of
            // it.
            socket.Dispose();
            throw;
        }
    }

    private static bool IsPublicAddress(IPAddress address)
    {
        if (address.IsIPv4MappedToIPv6) address = address.MapToIPv4();
        if (IPAddress.IsLoopback(address)) return false;
        // For IPv6, link-local, site-local, multicast, unique-local, the any address and IPv6None
        // are refused; everything else is accepted.
        if (address.AddressFamily == AddressFamily.InterNetworkV6)
            return !(address.IsIPv6LinkLocal || address.IsIPv6SiteLocal || address.IsIPv6Multicast ||
                     address.IsIPv6UniqueLocal || address.Equals(IPAddress.IPv6Any) || address.Equals(IPAddress.IPv6None));
        // IPv4 rules by first byte: 0, 10 and 127 refused; 100.64–100.127 refused (e.g. 100.70: 70
        // & 0xC0 = 64); 169.254, 172.16–172.31 (e.g. 172.20: 20 & 0xF0 = 16) and 192.168 refused;
        // 224 and above refused.
        var b = address.GetAddressBytes();
        return b[0] switch
        {
            0 or 10 or 127 => false,
            100 => (b[1] & 0xC0) != 64,
            169 => b[1] != 254,
            172 => (b[1] & 0xF0) != 16,
            192 => b[1] != 168,
            >= 224 => false,
            _ => true,
        };
    }

    private async Task<BackgroundAsset> RegisterAssetAsync(
        string fileName, string displayName, BackgroundType bgType,
        string? userId, int organizationId, string tag, CancellationToken ct)
    {
        // Tracked lookup by file name within the organization, so changes to the found row are
        // saved.
        var existing = await dbContext.BackgroundAssets
            .FirstOrDefaultAsync(b => b.FileName == fileName && b.OrganizationId == organizationId, ct);
        if (existing != null)
        {
            // A deactivated row is switched back on; the display name and tag from this call are
            // not applied to an existing row.
            if (!existing.IsActive)
            {
                existing.IsActive = true;
                await dbContext.SaveChangesAsync(ct);
            }
            return existing;
        }

        // Both callers pass BackgroundType.Custom; the tag is cleaned by NormalizeTag before
        // storing.
        var asset = new BackgroundAsset
        {
            FileName = fileName,
            DisplayName = displayName,
            BackgroundType = bgType,
            IsActive = true,
            UserId = userId,
            OrganizationId = organizationId,
            Tag = NormalizeTag(tag),
        };
        dbContext.BackgroundAssets.Add(asset);
        // Saving assigns the Id the download endpoints return.
        await dbContext.SaveChangesAsync(ct);
        return asset;
    }

    private static string? NormalizeTag(string? tag)
    {
        // Null and whitespace become empty, then trimmed and lowercased; empty results store null
        // and longer ones are cut to 80 characters, e.g. a 100-character query keeps its first 80.
        var normalized = (tag ?? string.Empty).Trim().ToLowerInvariant();
        if (normalized.Length == 0) return null;
        return normalized.Length > 80 ? normalized[..80] : normalized;
    }
}
