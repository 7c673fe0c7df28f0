/*
 * Serves the background library pages and JSON endpoints. It searches Pexels through the search
 * client and marks each hit as owned by the current organization. It downloads or accepts uploaded
 * media, passes the raw file to the video composer for optimization, and records it as a
 * BackgroundAsset row. Every action first gets the caller's organization from the org context, and
 * the database lookups filter by that organization id. Files sit in the web root's backgrounds
 * folder, named by Pexels id or by upload ticks, so one file can back rows of several
 * organizations. Ownership of a search hit is decided by matching that file-name pattern.
 */
using System.Security.Claims;
using System.Text.RegularExpressions;
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure;
using Cyredex.Infrastructure.Persistence;
using Hangfire;
using Cyredex.Web.Authorization;
using Cyredex.Infrastructure.Jobs;
using Cyredex.Web.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Cyredex.Web.Controllers;

/// <summary>
/// Background library — Pexels search + video download with FFmpeg optimization.
/// </summary>
[Authorize]
public partial class BackgroundsController : Controller
{
    private readonly IBackgroundSearchClient _searchClient;
    /// <summary>
    /// Used for both video optimization and photo optimization of downloaded and uploaded media.
    /// </summary>
    private readonly IVideoComposerService _videoComposer;
    private readonly AppDbContext _dbContext;
    private readonly IWebHostEnvironment _env;
    private readonly Cyredex.Web.Authorization.ICurrentOrgContext _orgContext;
    private readonly ILogger<BackgroundsController> _logger;
    /// <summary>
    /// The page size sent with every Pexels search, for both the HTML browser and the JSON
    /// endpoints.
    /// </summary>
    private const int PageSize = 24;
    /// <summary>
    /// Checked in UploadOwn alongside the request size limit attribute, which uses the same 200 MB
    /// figure. A file of exactly this size passes because the test is strictly greater.
    /// </summary>
    private const long MaxUploadBytes = 200L * 1024 * 1024; // 200 MB

    public BackgroundsController(
        IBackgroundSearchClient searchClient,
        IVideoComposerService videoComposer,
        AppDbContext dbContext,
        IWebHostEnvironment env,
        Cyredex.Web.Authorization.ICurrentOrgContext orgContext,
        ILogger<BackgroundsController> logger)
    {
        _searchClient = searchClient;
        _videoComposer = videoComposer;
        _dbContext = dbContext;
        _env = env;
        _orgContext = orgContext;
        _logger = logger;
    }

    /// <summary>
    /// True on desktop builds or when a Pexels API key is configured. Configuration is pulled from
    /// request services on each call, so this needs a live HttpContext.
    /// </summary>
    private bool SearchAvailable()
    {
        var config = HttpContext.RequestServices.GetRequiredService<IConfiguration>();
        return DependencyInjection.IsDesktop(config) || !string.IsNullOrWhiteSpace(config["ExternalApis:Pexels:ApiKey"]);
    }

    // Maps a duration bucket (seconds) to the min/max duration filter sent to Pexels; 0 = any.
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

    /// <summary>
    /// Browse backgrounds by search term.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> Browse(
        string query = "mosque",
        string type = "videos",
        int page = 1,
        int duration = 0,
        string show = "",
        string link = "",
        CancellationToken ct = default)
    {
        // Accept only known duration buckets (0 = any); anything else falls back to "Any" so the UI
        // never refers to a chip we don't render.
        duration = duration is 20 or 30 or 40 or 50 or 60 or 90 or 180 ? duration : 0;
        var apiKeyConfigured = SearchAvailable();

        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        var membership = await _orgContext.GetMembershipAsync(ct);
        // This id scopes every query below: library contents and owned flags belong to the
        // organization, not to the user.
        var organizationId = membership.OrganizationId;
        var vm = new BrowseBackgroundsViewModel
        {
            Query = query,
            MediaType = type,
            Page = page,
            DurationBucket = duration,
            ApiKeyConfigured = apiKeyConfigured,
            ShowLibrary = show == "library",
        };

        // Load the organization's library assets
        if (show == "library")
        {
            // Library mode is served before the search check, so saved backgrounds can be listed
            // even when Pexels search is unavailable. Only active rows are listed, newest id
            // first.
            var assets = await _dbContext.BackgroundAssets
                .AsNoTracking()
                .Where(b => b.OrganizationId == organizationId && b.IsActive)
                .OrderByDescending(b => b.Id)
                .ToListAsync(ct);

            // Whether an item is a video depends only on a .mp4 or .webm extension. Every other
            // asset, including the .jpg files written by the photo paths, is treated as a photo.
            vm.MyLibrary = assets.Select(a => new MyLibraryItem(
                a.Id,
                a.FileName,
                a.DisplayName,
                a.FileName.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase) || a.FileName.EndsWith(".webm", StringComparison.OrdinalIgnoreCase),
                a.LoopStyle,
                a.PhotoMotion)).ToList();
            return View(vm);
        }

        // Without search, the view gets only the flags set above, with no results and no paging.
        if (!apiKeyConfigured)
        {
            // Show nothing but empty state
            return View(vm);
        }

        // Paste-a-link mode: a single Pexels video or photo (URL or bare id) bypasses the category browser.
        if (!string.IsNullOrWhiteSpace(link))
        {
            vm.LinkInput = link;
            vm.IsLinkResult = true;

            // The photo parser runs first because it accepts only URLs. A bare number fails it and
            // falls through to the video parser, so a pasted plain id is always looked up as a
            // video.
            if (TryParsePexelsPhotoId(link, out var photoId))
            {
                vm.MediaType = "photos";
                var singlePhoto = await _searchClient.GetPhotoByIdAsync(photoId, ct);
                if (singlePhoto is null)
                {
                    TempData["Error"] = $"Nuk u gjet foto me id {photoId} në Pexels (kontrollo linkun).";
                    return View(vm);
                }
                // Ownership is an exact match on the name DownloadPhoto would create. For example,
                // photo 42 counts as owned when the organization has a row named
                // bg_pexels_photo_42.jpg.
                var ownedPhoto = await _dbContext.BackgroundAssets.AsNoTracking()
                    .AnyAsync(b => b.OrganizationId == organizationId && b.FileName == $"bg_pexels_photo_{singlePhoto.Id}.jpg", ct);
                vm.TotalResults = 1;
                vm.Photos = new List<BackgroundPhotoItem>
                {
                    new(singlePhoto.Id, singlePhoto.Src.Medium, singlePhoto.Src.Original, singlePhoto.Photographer, singlePhoto.Width, singlePhoto.Height, ownedPhoto)
                };
                return View(vm);
            }

            // Any link that is not a photo link is shown in video mode, even when it fails to
            // parse, so the error message renders on the video tab.
            vm.MediaType = "videos";
            if (!TryParsePexelsVideoId(link, out var videoId))
            {
                TempData["Error"] = "Linku nuk u njoh si video/foto Pexels. Ngjit një link si: https://www.pexels.com/video/.../ ose https://www.pexels.com/photo/.../";
                return View(vm);
            }
            var single = await _searchClient.GetVideoByIdAsync(videoId, ct);
            if (single is null)
            {
                TempData["Error"] = $"Nuk u gjet video me id {videoId} në Pexels (kontrollo linkun).";
                return View(vm);
            }
            // A video whose file list has no MP4 with a link cannot be downloaded, so it is
            // reported instead of shown.
            var best = PickBestFile(single.VideoFiles);
            if (best is null)
            {
                TempData["Error"] = "Kjo video nuk ka skedar MP4 të shkarkueshëm.";
                return View(vm);
            }
            // Matches the exact name Download writes for this id, bg_pexels_{id}.mp4.
            var owned = await _dbContext.BackgroundAssets.AsNoTracking()
                .AnyAsync(b => b.OrganizationId == organizationId && b.FileName == $"bg_pexels_{single.Id}.mp4", ct);
            vm.TotalResults = 1;
            vm.Videos = new List<BackgroundVideoItem>
            {
                new(single.Id, single.Image, best.Link, single.User.Name, single.Duration, single.Width, single.Height, owned)
            };
            return View(vm);
        }

        // Browse sends the raw query to Pexels; only SearchApi runs it through TranslateQuery.
        if (type == "photos")
        {
            var result = await _searchClient.SearchPhotosAsync(query, page, PageSize, ct);
            if (result is null) return View(vm);

            // Get owned photo IDs
            var ownedPhotos = await _dbContext.BackgroundAssets
                .AsNoTracking()
                .Where(b => b.OrganizationId == organizationId && b.FileName.StartsWith("bg_pexels_photo_"))
                .Select(b => Path.GetFileNameWithoutExtension(b.FileName))
                .ToHashSetAsync(ct);

            // The paging flags come from whether Pexels returned next and previous page links, not
            // from comparing TotalResults with the page number.
            vm.TotalResults = result.TotalResults;
            vm.HasNextPage = result.NextPage is not null;
            vm.HasPrevPage = result.PrevPage is not null;
            vm.Photos = result.Photos.Select(p => new BackgroundPhotoItem(
                p.Id,
                p.Src.Medium,
                p.Src.Original,
                p.Photographer,
                p.Width,
                p.Height,
                ownedPhotos.Contains($"bg_pexels_photo_{p.Id}"))).ToList();
        }
        else
        {
            // For example, duration 90 asks Pexels for 61 to 90 seconds, 180 asks for 91 to 300,
            // and 0 sends no bounds.
            var (minDur, maxDur) = DurationRange(duration);
            var result = await _searchClient.SearchVideosAsync(query, page, PageSize, minDur, maxDur, ct);
            if (result is null) return View(vm);

            // Both prefixes are tested because photo names also begin with bg_pexels_. Names are
            // compared without extension, so bg_pexels_77.mp4 becomes bg_pexels_77 and matches
            // video 77.
            var ownedVideos = await _dbContext.BackgroundAssets
                .AsNoTracking()
                .Where(b => b.OrganizationId == organizationId && b.FileName.StartsWith("bg_pexels_") && !b.FileName.StartsWith("bg_pexels_photo_"))
                .Select(b => Path.GetFileNameWithoutExtension(b.FileName))
                .ToHashSetAsync(ct);

            vm.TotalResults = result.TotalResults;
            vm.HasNextPage = result.NextPage is not null;
            vm.HasPrevPage = result.PrevPage is not null;
            // Videos without a downloadable MP4 file are dropped.
            vm.Videos = result.Videos.Select(v =>
            {
                // When best is null the item gets an empty URL and is removed by the Where below,
                // so a page can hold fewer than PageSize videos.
                var best = PickBestFile(v.VideoFiles);
                return new BackgroundVideoItem(
                    v.Id,
                    v.Image,                 // poster preview
                    best?.Link ?? string.Empty,
                    v.User.Name,
                    v.Duration,
                    v.Width,
                    v.Height,
                    ownedVideos.Contains($"bg_pexels_{v.Id}"));
            }).Where(v => !string.IsNullOrEmpty(v.VideoUrl)).ToList();
        }

        return View(vm);
    }

    /// <summary>
    /// AJAX endpoint: search Pexels and return JSON results.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> SearchApi(
        string query = "mosque",
        string type = "videos",
        int page = 1,
        int duration = 0,
        CancellationToken ct = default)
    {
        // Uses the same bucket whitelist as Browse, so DurationRange only ever sees a known bucket
        // or 0.
        duration = duration is 20 or 30 or 40 or 50 or 60 or 90 or 180 ? duration : 0;
        if (!SearchAvailable())
        {
            return Ok(new { success = false, error = "Pexels API key nuk është konfiguruar.", items = Array.Empty<object>() });
        }

        var membership = await _orgContext.GetMembershipAsync(ct);
        var organizationId = membership.OrganizationId;
        // Translate common Albanian terms to English for better search results
        var effectiveQuery = string.IsNullOrWhiteSpace(query) ? "mosque" : query;
        // Translation runs after the blank-query fallback, so an empty query searches for mosque.
        // A query like Xhamia natë becomes mosque night sky before it reaches Pexels.
        effectiveQuery = TranslateQuery(effectiveQuery);

        if (type == "photos")
        {
            return await SearchPhotosApiAsync(effectiveQuery, page, organizationId, ct);
        }

        return await SearchVideosApiAsync(effectiveQuery, page, duration, organizationId, ct);
    }

    /// <summary>
    /// Returns the JSON the grid reads: success, hasMore taken from the Pexels next-page link, the
    /// echoed page, and items with id, type, poster, url, author, duration and owned. A failed
    /// search returns success false with an empty items array and status 200.
    /// </summary>
    private async Task<IActionResult> SearchVideosApiAsync(
        string effectiveQuery, int page, int duration, int organizationId, CancellationToken ct)
    {
        var (minDurVal, maxDurVal) = DurationRange(duration);
        var result = await _searchClient.SearchVideosAsync(effectiveQuery, page, PageSize, minDurVal, maxDurVal, ct);
        if (result is null) return Ok(new { success = false, error = "Kërkimi dështoi. Provo sërish.", items = Array.Empty<object>() });

        var owned = await _dbContext.BackgroundAssets
            .AsNoTracking()
            .Where(b => b.OrganizationId == organizationId && b.FileName.StartsWith("bg_pexels_") && !b.FileName.StartsWith("bg_pexels_photo_"))
            .Select(b => Path.GetFileNameWithoutExtension(b.FileName))
            .ToHashSetAsync(ct);

        var videos = result.Videos.Select(v =>
        {
            var best = PickBestFile(v.VideoFiles);
            return new { id = v.Id, type = "video", poster = v.Image, url = best?.Link ?? string.Empty, author = v.User.Name, duration = v.Duration, owned = owned.Contains($"bg_pexels_{v.Id}") };
        }).Where(v => !string.IsNullOrEmpty(v.url)).ToList();

        return Ok(new { success = true, hasMore = result.NextPage is not null, page, items = videos });
    }

    /// <summary>
    /// Photo items use the same field names as video items, with duration fixed at 0, so one list
    /// can hold both kinds. The medium rendition is the poster and the original is the url; entries
    /// without an original URL are dropped.
    /// </summary>
    private async Task<IActionResult> SearchPhotosApiAsync(
        string effectiveQuery, int page, int organizationId, CancellationToken ct)
    {
        var result = await _searchClient.SearchPhotosAsync(effectiveQuery, page, PageSize, ct);
        if (result is null) return Ok(new { success = false, error = "Kërkimi dështoi. Provo sërish.", items = Array.Empty<object>() });

        var owned = await _dbContext.BackgroundAssets
            .AsNoTracking()
            .Where(b => b.OrganizationId == organizationId && b.FileName.StartsWith("bg_pexels_photo_"))
            .Select(b => Path.GetFileNameWithoutExtension(b.FileName))
            .ToHashSetAsync(ct);

        var photos = result.Photos.Select(p => new
        {
            id = p.Id,
            type = "photo",
            poster = p.Src.Medium,
            url = p.Src.Original,
            author = p.Photographer,
            duration = 0,
            owned = owned.Contains($"bg_pexels_photo_{p.Id}"),
        }).Where(p => !string.IsNullOrEmpty(p.url)).ToList();

        return Ok(new { success = true, hasMore = result.NextPage is not null, page, items = photos });
    }

    /// <summary>
    /// AJAX endpoint: paste a Pexels video or photo link / id and return a single result for the grid.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> ResolveLinkApi(string link, CancellationToken ct)
    {
        // As in SearchApi, every reply here is 200 with a success flag, so the caller must check
        // success rather than the HTTP status.
        if (!SearchAvailable())
        {
            return Ok(new { success = false, error = "Pexels API key nuk është konfiguruar." });
        }

        var membership = await _orgContext.GetMembershipAsync(ct);
        var organizationId = membership.OrganizationId;

        // Photo link / id (e.g. pexels.com/photo/...-26670638/)
        if (TryParsePexelsPhotoId(link, out var photoId))
        {
            return await ResolvePhotoLinkAsync(photoId, organizationId, ct);
        }

        // Video link / id
        if (TryParsePexelsVideoId(link, out var videoId))
        {
            return await ResolveVideoLinkAsync(videoId, organizationId, ct);
        }

        return Ok(new { success = false, error = "Linku nuk u njoh si video ose foto Pexels." });
    }

    /// <summary>
    /// Runs the same checks as Browse's link mode, but returns a single item object in the grid's
    /// JSON shape instead of a view.
    /// </summary>
    private async Task<IActionResult> ResolveVideoLinkAsync(int videoId, int organizationId, CancellationToken ct)
    {
        var single = await _searchClient.GetVideoByIdAsync(videoId, ct);
        if (single is null)
        {
            return Ok(new { success = false, error = $"Nuk u gjet video me id {videoId} (kontrollo linkun)." });
        }
        var best = PickBestFile(single.VideoFiles);
        if (best is null)
        {
            return Ok(new { success = false, error = "Kjo video nuk ka skedar MP4 të shkarkueshëm." });
        }
        var owned = await _dbContext.BackgroundAssets.AsNoTracking()
            .AnyAsync(b => b.OrganizationId == organizationId && b.FileName == $"bg_pexels_{single.Id}.mp4", ct);
        return Ok(new
        {
            success = true,
            item = new { id = single.Id, type = "video", poster = single.Image, url = best.Link, author = single.User.Name, duration = single.Duration, owned },
        });
    }

    /// <summary>
    /// Photos need no rendition choice: the original is the url and the medium one is the poster.
    /// </summary>
    private async Task<IActionResult> ResolvePhotoLinkAsync(int photoId, int organizationId, CancellationToken ct)
    {
        var single = await _searchClient.GetPhotoByIdAsync(photoId, ct);
        if (single is null)
        {
            return Ok(new { success = false, error = $"Nuk u gjet foto me id {photoId} (kontrollo linkun)." });
        }
        var owned = await _dbContext.BackgroundAssets.AsNoTracking()
            .AnyAsync(b => b.OrganizationId == organizationId && b.FileName == $"bg_pexels_photo_{single.Id}.jpg", ct);
        return Ok(new
        {
            success = true,
            item = new { id = single.Id, type = "photo", poster = single.Src.Medium, url = single.Src.Original, author = single.Photographer, duration = 0, owned },
        });
    }

    // Pexels URLs look like:  https://www.pexels.com/video/<slug-with-digits-and-hyphens>-<id>/
    // We capture the trailing numeric id before the final slash.
    [GeneratedRegex(@"pexels\.com/(?:[^?#]*/)?video/(?:[^/?#]*-)?(\d+)", RegexOptions.IgnoreCase)]
    private static partial Regex PexelsVideoLinkRegex();

    /// <summary>
    /// Matches pexels.com, then an optional path prefix such as a language segment, then photo/,
    /// then an optional slug ending in a hyphen, and captures the digits after it. For
    /// pexels.com/photo/red-door-512/ the group is 512. A slug with no trailing digits does not
    /// match.
    /// </summary>
    [GeneratedRegex(@"pexels\.com/(?:[^?#]*/)?photo/(?:[^/?#]*-)?(\d+)", RegexOptions.IgnoreCase)]
    private static partial Regex PexelsPhotoLinkRegex();

    /// <summary>
    /// Accepts either a bare numeric id ("7298009") or a Pexels video URL
    /// (https://www.pexels.com/video/mosque-mosque-timelapse-background-video-7298009/) and returns the video id.
    /// </summary>
    private static bool TryParsePexelsVideoId(string? input, out int id)
    {
        // Every false return leaves id at 0.
        id = 0;
        if (string.IsNullOrWhiteSpace(input)) return false;
        input = input.Trim();
        // A bare integer such as 42, after trimming, is taken as a video id directly. A run of
        // digits too large for int fails here, and also fails the TryParse after the regex.
        if (int.TryParse(input, out id)) return true;
        var m = PexelsVideoLinkRegex().Match(input);
        if (m.Success && int.TryParse(m.Groups[1].Value, out id)) return true;
        id = 0;
        return false;
    }

    /// <summary>
    /// Accepts a Pexels photo URL
    /// (https://www.pexels.com/photo/mosque-under-cloudy-skies-26670638/) and returns the photo id.
    /// </summary>
    private static bool TryParsePexelsPhotoId(string? input, out int id)
    {
        id = 0;
        if (string.IsNullOrWhiteSpace(input)) return false;
        // Unlike the video parser there is no bare-number branch, so only text containing
        // pexels.com and photo/ yields an id.
        var m = PexelsPhotoLinkRegex().Match(input.Trim());
        if (m.Success && int.TryParse(m.Groups[1].Value, out id)) return true;
        id = 0;
        return false;
    }

    /// <summary>
    /// Download a Pexels video, optimize with FFmpeg, and register it in BackgroundAssets.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Download(
        int videoId,
        string videoUrl,
        string authorName,
        string query,
        CancellationToken ct)
    {
        // videoUrl must be non-empty, but its value is not read after this check.
        if (string.IsNullOrWhiteSpace(videoUrl))
        {
            return BadRequest(new { error = "URL mungon." });
        }

        // The name depends only on the Pexels id. The same video taken by several organizations
        // therefore shares one file, while each organization gets its own row through
        // RegisterAsset.
        var fileName = $"bg_pexels_{videoId}.mp4";
        var backgroundsDir = Path.Combine(_env.WebRootPath, "backgrounds");
        var destPath = Path.Combine(backgroundsDir, fileName);
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;

        var membership = await _orgContext.GetMembershipAsync(ct);
        var organizationId = membership.OrganizationId;
        string message;

        // Skip if already downloaded
        if (System.IO.File.Exists(destPath))
        {
            // When the file is already present no network call is made. The organization is linked
            // to the file, and an inactive row for it is reactivated.
            await RegisterAsset(fileName, $"Pexels - {authorName}", BackgroundType.Custom, userId, organizationId, query, ct);
            message = $"U shtua në bibliotekë: Pexels - {authorName}";
        }
        else
        {
            // Download the video
            Directory.CreateDirectory(backgroundsDir);
            // The optimizer reads this temporary .raw file and writes destPath. The finally block
            // deletes the raw file on success, on failure and on the early returns.
            var rawPath = destPath + ".raw";

            try
            {
                // Resolve the download link from Pexels by id rather than using the posted URL.
                var video = await _searchClient.GetVideoByIdAsync(videoId, ct);
                if (video is null)
                {
                    return BadRequest(new { error = $"Nuk u gjet video me id {videoId} në Pexels (kontrollo linkun)." });
                }
                var sourceUrl = PickBestFile(video.VideoFiles)?.Link;
                if (string.IsNullOrEmpty(sourceUrl))
                {
                    return BadRequest(new { error = "Kjo video nuk ka skedar MP4 të shkarkueshëm." });
                }

                // An HTTP failure or a non-success status throws here and ends in the catch, which
                // returns 500.
                await DownloadRawFileAsync(sourceUrl, rawPath, ct);

                // Optimize with FFmpeg
                await _videoComposer.OptimizeBackgroundAsync(rawPath, destPath, ct);

                await RegisterAsset(fileName, $"Pexels - {authorName}", BackgroundType.Custom, userId, organizationId, query, ct);
                message = $"U shkarkua: Pexels - {authorName}";
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to download/optimize Pexels video {Id}", videoId);
                // Clean up partial files
                if (System.IO.File.Exists(destPath)) System.IO.File.Delete(destPath);
                // Only the first 120 characters of the exception message are returned. The catch
                // also deletes destPath, so a half-written output is not later taken as a finished
                // download by the existence check above.
                return StatusCode(500, new { error = "Shkarkimi dështoi: " + ex.Message[..Math.Min(ex.Message.Length, 120)] });
            }
            finally
            {
                if (System.IO.File.Exists(rawPath)) System.IO.File.Delete(rawPath);
            }
        }

        // Re-read without tracking to get the row's id. If an active row already existed, it
        // returns that row's earlier display name, which can differ from the one built here.
        var dbAsset = await _dbContext.BackgroundAssets.AsNoTracking()
            .FirstOrDefaultAsync(b => b.FileName == fileName && b.OrganizationId == organizationId, ct);
        return Ok(new
        {
            message,
            id = dbAsset?.Id ?? 0,
            fileName,
            previewUrl = $"/backgrounds/{fileName}",
            displayName = dbAsset?.DisplayName ?? ($"Pexels - {authorName}")
        });
    }

    /// <summary>
    /// Toggle the favourite flag on a background.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ToggleFavorite(int id, CancellationToken ct)
    {
        var membership = await _orgContext.GetMembershipAsync(ct);
        var organizationId = membership.OrganizationId;
        // Filtering by organization means an id from another organization returns 404 and changes
        // nothing.
        var asset = await _dbContext.BackgroundAssets.FirstOrDefaultAsync(b => b.Id == id && b.OrganizationId == organizationId, ct);
        if (asset is null) return NotFound();

        // The flip is made on the tracked entity and saved. The reply echoes the stored value so
        // the client gets the new state.
        asset.IsFavorite = !asset.IsFavorite;
        await _dbContext.SaveChangesAsync(ct);
        return Ok(new { success = true, isFavorite = asset.IsFavorite });
    }

    /// <summary>
    /// Set the per-background loop style.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SetLoopStyle(int id, BackgroundLoopStyle style, CancellationToken ct)
    {
        var membership = await _orgContext.GetMembershipAsync(ct);
        var organizationId = membership.OrganizationId;
        var asset = await _dbContext.BackgroundAssets.FirstOrDefaultAsync(b => b.Id == id && b.OrganizationId == organizationId, ct);
        if (asset is null) return NotFound();

        asset.LoopStyle = style;
        await _dbContext.SaveChangesAsync(ct);
        // The reply returns the stored style as its integer value.
        return Ok(new { success = true, style = (int)asset.LoopStyle });
    }

    /// <summary>
    /// Sets the Ken-Burns motion intensity for a photo background.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SetPhotoMotion(int id, PhotoMotion motion, CancellationToken ct)
    {
        var membership = await _orgContext.GetMembershipAsync(ct);
        var organizationId = membership.OrganizationId;
        var asset = await _dbContext.BackgroundAssets.FirstOrDefaultAsync(b => b.Id == id && b.OrganizationId == organizationId, ct);
        if (asset is null) return NotFound();

        asset.PhotoMotion = motion;
        await _dbContext.SaveChangesAsync(ct);
        // The reply returns the stored motion as its integer value.
        return Ok(new { success = true, motion = (int)asset.PhotoMotion });
    }

    /// <summary>
    /// Translate common Albanian search terms to English for Pexels API.
    /// </summary>
    private static string TranslateQuery(string query)
    {
        // Whole-word lookups; unknown words pass through unchanged.
        var words = query
            .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // GetValueOrDefault returns the word itself when there is no entry, and the dictionary's
        // comparer ignores case. For example, Deti Blu becomes sea Blu; the empty entry from a
        // double space is dropped by the split options.
        var translated = words.Select(w => QueryTranslations.GetValueOrDefault(w, w));
        return string.Join(' ', translated);
    }

    /// <summary>
    /// Keys are single words because TranslateQuery looks up whole words. A value may hold several
    /// words; for example, nata becomes night sky, which adds terms to the search.
    /// </summary>
    private static readonly Dictionary<string, string> QueryTranslations = new(StringComparer.OrdinalIgnoreCase)
    {
        ["xhami"] = "mosque",
        ["xhamia"] = "mosque",
        ["xhamija"] = "mosque",
        ["natyrë"] = "nature",
        ["natyra"] = "nature",
        ["nature"] = "nature",
        ["mali"] = "mountain",
        ["male"] = "mountains",
        ["mal"] = "mountain",
        ["deti"] = "sea",
        ["det"] = "sea",
        ["oqeani"] = "ocean",
        ["qielli"] = "sky",
        ["qiell"] = "sky",
        ["retë"] = "clouds",
        ["re"] = "clouds",
        ["shi"] = "rain",
        ["shiu"] = "rain",
        ["borë"] = "snow",
        ["bora"] = "snow",
        ["pylli"] = "forest",
        ["pyll"] = "forest",
        ["lumi"] = "river",
        ["lum"] = "river",
        ["dielli"] = "sunset",
        ["perëndimi"] = "sunset",
        ["agimi"] = "sunrise",
        ["nata"] = "night sky",
        ["natë"] = "night sky",
        ["yjet"] = "stars",
        ["hëna"] = "moon",
        ["shkretëtira"] = "desert",
        ["shkretëtirë"] = "desert",
        ["qabja"] = "kaaba mecca",
        ["qabe"] = "kaaba mecca",
        ["meka"] = "mecca",
        ["medina"] = "medina mosque",
        ["kurani"] = "quran",
        ["kuran"] = "quran",
        ["lutje"] = "prayer islam",
        ["lutja"] = "prayer islam",
        ["ujëvara"] = "waterfall",
        ["ujëvarë"] = "waterfall",
    };

    /// <summary>
    /// Upload your own photo or video into the background library (Bibliotek → Ngarko imazh/video).
    /// Videos are FFmpeg-optimized; photos are optimized as background images.
    /// </summary>
    private static readonly HashSet<string> UploadPhotoExts = new(StringComparer.OrdinalIgnoreCase)
        { ".jpg", ".jpeg", ".png", ".webp", ".bmp" };
    /// <summary>
    /// The upload type is chosen from the extension of the client's file name, ignoring case. For
    /// example, CLIP.MOV counts as a video; the two sets share no extension.
    /// </summary>
    private static readonly HashSet<string> UploadVideoExts = new(StringComparer.OrdinalIgnoreCase)
        { ".mp4", ".mov", ".mkv", ".webm", ".avi", ".m4v", ".3gp", ".mpg", ".wmv", ".flv" };

    /// <summary>
    /// Rejects bodies over 200 MB at the request level; MaxUploadBytes repeats that figure for the
    /// check inside the method.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    [RequestSizeLimit(200L * 1024 * 1024)]
    public async Task<IActionResult> UploadOwn(IFormFile file, CancellationToken ct)
    {
        // A missing or zero-length file returns 400 before any disk or database work.
        if (file is null || file.Length == 0)
            return BadRequest(new { error = "Zgjidh një skedar." });
        if (file.Length > MaxUploadBytes)
            return BadRequest(new { error = "Skedari është shumë i madh (max 200 MB)." });

        var ext = Path.GetExtension(file.FileName);
        var isVideo = UploadVideoExts.Contains(ext);
        var isPhoto = UploadPhotoExts.Contains(ext);
        if (!isVideo && !isPhoto)
            return BadRequest(new { error = "Format i pa lejuar. Lejohen foto (jpg, png, webp) ose video (mp4, mov, mkv, webm...)." });

        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        // Ticks and the user id make the stored name, for example bg_upload_{user}_{ticks}.mp4.
        // The stored extension is .mp4 or .jpg whatever format was sent.
        var ticks = DateTime.UtcNow.Ticks;

        var membership = await _orgContext.GetMembershipAsync(ct);
        var organizationId = membership.OrganizationId;

        var fileName = $"bg_upload_{userId}_{ticks}{(isVideo ? ".mp4" : ".jpg")}";
        var backgroundsDir = Path.Combine(_env.WebRootPath, "backgrounds");
        var destPath = Path.Combine(backgroundsDir, fileName);
        Directory.CreateDirectory(backgroundsDir);

        // The raw copy keeps the uploaded extension at its end, for example name.mp4.raw.mov. The
        // finally block deletes it whatever the outcome.
        var rawPath = destPath + ".raw" + ext;
        try
        {
            // The using block closes the raw file before the optimizer opens it.
            await using (var fs = System.IO.File.Create(rawPath))
                await file.CopyToAsync(fs, ct);

            if (isVideo)
                await _videoComposer.OptimizeBackgroundAsync(rawPath, destPath, ct);
            else
                await _videoComposer.OptimizeBackgroundPhotoAsync(rawPath, destPath, ct);

            // The display name is the uploaded name without its extension. A blank name gets a
            // fixed fallback, and long names are cut to 80 characters.
            var displayName = Path.GetFileNameWithoutExtension(file.FileName);
            if (string.IsNullOrWhiteSpace(displayName)) displayName = "Sfond i ngarkuar";
            if (displayName.Length > 80) displayName = displayName[..80];

            // Uploads add their row directly instead of through RegisterAsset, so they have no
            // tag.
            _dbContext.BackgroundAssets.Add(new BackgroundAsset
            {
                FileName = fileName,
                DisplayName = displayName,
                BackgroundType = BackgroundType.Custom,
                IsActive = true,
                UserId = userId,
                OrganizationId = organizationId,
            });
            await _dbContext.SaveChangesAsync(ct);

            // Re-queried to return the database id of the row just saved; id falls back to 0 if
            // the row is not found.
            var dbAsset = await _dbContext.BackgroundAssets.AsNoTracking()
                .FirstOrDefaultAsync(b => b.FileName == fileName && b.OrganizationId == organizationId, ct);
            return Ok(new
            {
                message = $"U ngarkua: {displayName}",
                id = dbAsset?.Id ?? 0,
                type = isVideo ? "video" : "photo",
                fileName,
                previewUrl = $"/backgrounds/{fileName}",
                displayName,
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Background upload failed for {FileName}", file.FileName);
            // Only the optimized output is removed here, and the finally block handles the raw
            // copy. If the failure came before SaveChangesAsync, no row was written.
            if (System.IO.File.Exists(destPath)) System.IO.File.Delete(destPath);
            return StatusCode(500, new { error = "Ngarkimi dështoi: " + ex.Message[..Math.Min(ex.Message.Length, 120)] });
        }
        finally
        {
            if (System.IO.File.Exists(rawPath)) System.IO.File.Delete(rawPath);
        }
    }

    /// <summary>
    /// Remove a background from your library (soft delete — the file stays on disk).
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> DeleteAsset(int id, CancellationToken ct)
    {
        var membership = await _orgContext.GetMembershipAsync(ct);
        var organizationId = membership.OrganizationId;
        var asset = await _dbContext.BackgroundAssets.FirstOrDefaultAsync(b => b.Id == id && b.OrganizationId == organizationId, ct);
        if (asset is null) return NotFound();

        // This is a soft delete. The row and the file stay, so the owned checks in Browse and the
        // APIs still report the item as owned, and Download makes the row active again.
        asset.IsActive = false;
        await _dbContext.SaveChangesAsync(ct);
        // TempData carries the message across the redirect back to the library view.
        TempData["Success"] = $"'{asset.DisplayName}' u hoq nga bibliotheka.";
        return RedirectToAction(nameof(Browse), new { show = "library" });
    }

    /// <summary>
    /// Re-optimise the background library in a background Hangfire job.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public IActionResult RecompressLibrary()
    {
        // Enqueue only schedules the job on the local queue and returns its id at once. The work
        // runs later in a Hangfire worker, outside this request.
        var jobId = BackgroundJob.Enqueue<BackgroundOptimizationJob>(HangfireQueues.Local, j => j.ExecuteAsync());
        TempData["Success"] = $"Kompresimi i sfondev filloi (Job #{jobId}). Shiko Hangfire dashboard për progres.";
        return RedirectToAction(nameof(Browse), new { show = "library" });
    }

    /// <summary>
    /// Shared by Download and DownloadPhoto. Streams the response body to destPath, and File.Create
    /// overwrites any file already there.
    /// </summary>
    private async Task DownloadRawFileAsync(string url, string destPath, CancellationToken ct)
    {
        _logger.LogInformation("Downloading raw Pexels video from {Url}", url);
        // Creates a new client from the factory on each call, with the timeout raised above the
        // 100-second HttpClient default.
        using var httpClient = HttpContext.RequestServices.GetRequiredService<IHttpClientFactory>().CreateClient();
        httpClient.Timeout = TimeSpan.FromMinutes(5);

        // ResponseHeadersRead returns once the headers arrive, so the body is copied to disk as a
        // stream instead of being held in memory.
        using var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
        // A non-success status throws HttpRequestException, which the callers' catch blocks turn
        // into a 500 reply.
        response.EnsureSuccessStatusCode();

        await using var stream = await response.Content.ReadAsStreamAsync(ct);
        await using var file = System.IO.File.Create(destPath);
        await stream.CopyToAsync(file, ct);

        // The size is logged in whole kilobytes; for example, 5,000,000 bytes logs as 4882KB.
        _logger.LogInformation("Raw downloaded: {Size}KB", new FileInfo(destPath).Length / 1024);
    }

    /// <summary>
    /// Download a Pexels photo as a background image and register it in BackgroundAssets.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> DownloadPhoto(
        int photoId,
        string photoUrl,
        string authorName,
        string query,
        CancellationToken ct)
    {
        // photoUrl only has to be non-empty; it is not read again.
        if (string.IsNullOrWhiteSpace(photoUrl))
        {
            return BadRequest(new { error = "URL mungon." });
        }

        // Named by Pexels photo id with a fixed .jpg extension, the pattern the owned checks in
        // Browse and the APIs match.
        var fileName = $"bg_pexels_photo_{photoId}.jpg";
        var backgroundsDir = Path.Combine(_env.WebRootPath, "backgrounds");
        var destPath = Path.Combine(backgroundsDir, fileName);
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;

        var membership = await _orgContext.GetMembershipAsync(ct);
        var organizationId = membership.OrganizationId;
        var displayName = $"Pexels Foto - {authorName}";
        string message;

        if (System.IO.File.Exists(destPath))
        {
            await RegisterAsset(fileName, displayName, BackgroundType.Custom, userId, organizationId, query, ct);
            message = $"U shtua në bibliotekë: {displayName}";
        }
        else
        {
            Directory.CreateDirectory(backgroundsDir);
            var rawPath = destPath + ".raw";

            try
            {
                // Resolve the download link from Pexels by id rather than using the posted URL.
                var photo = await _searchClient.GetPhotoByIdAsync(photoId, ct);
                // A null photo and a photo without an original URL both end in the same 400 reply.
                var sourceUrl = photo?.Src.Original;
                if (string.IsNullOrEmpty(sourceUrl))
                {
                    return BadRequest(new { error = $"Nuk u gjet foto me id {photoId} në Pexels (kontrollo linkun)." });
                }

                await DownloadRawFileAsync(sourceUrl, rawPath, ct);
                // Photos go through the photo optimizer instead of the video one. An error from
                // the download or the optimizer falls to the catch below.
                await _videoComposer.OptimizeBackgroundPhotoAsync(rawPath, destPath, ct);

                await RegisterAsset(fileName, displayName, BackgroundType.Custom, userId, organizationId, query, ct);
                message = $"U shkarkua: {displayName}";
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to download/optimize Pexels photo {Id}", photoId);
                if (System.IO.File.Exists(destPath)) System.IO.File.Delete(destPath);
                return StatusCode(500, new { error = "Shkarkimi dështoi: " + ex.Message[..Math.Min(ex.Message.Length, 120)] });
            }
            finally
            {
                if (System.IO.File.Exists(rawPath)) System.IO.File.Delete(rawPath);
            }
        }

        // Unlike Download's reply, this one carries type photo. The display name falls back to the
        // one built here when no row is found.
        var dbAsset = await _dbContext.BackgroundAssets.AsNoTracking()
            .FirstOrDefaultAsync(b => b.FileName == fileName && b.OrganizationId == organizationId, ct);
        return Ok(new
        {
            message,
            id = dbAsset?.Id ?? 0,
            type = "photo",
            fileName,
            previewUrl = $"/backgrounds/{fileName}",
            displayName = dbAsset?.DisplayName ?? displayName
        });
    }

    /// <summary>
    /// Keeps one row per file name and organization. A missing row is inserted as active with the
    /// normalized tag, and an inactive row is reactivated. An active row is left unchanged, so its
    /// display name and tag keep their first values.
    /// </summary>
    private async Task RegisterAsset(
        string fileName,
        string displayName,
        BackgroundType bgType,
        string userId,
        int organizationId,
        string? tag,
        CancellationToken ct)
    {
        // Avoid duplicates by filename per tenant
        var existing = await _dbContext.BackgroundAssets
            .FirstOrDefaultAsync(b => b.FileName == fileName && b.OrganizationId == organizationId, ct);

        if (existing is null)
        {
            _dbContext.BackgroundAssets.Add(new BackgroundAsset
            {
                FileName = fileName,
                DisplayName = displayName,
                BackgroundType = bgType,
                IsActive = true,
                UserId = userId,
                OrganizationId = organizationId,
                Tag = NormalizeTag(tag)
            });
            await _dbContext.SaveChangesAsync(ct);
        }
        else if (!existing.IsActive)
        {
            existing.IsActive = true;
            await _dbContext.SaveChangesAsync(ct);
        }
    }

    /// <summary>Normalize the search keyword used to tag an asset to a trimmed, lower-case token of at most
    /// 80 characters. Returns null when empty so the asset is treated as untagged.</summary>
    private static string? NormalizeTag(string? tag)
    {
        var raw = (tag ?? string.Empty).Trim().ToLowerInvariant();
        if (raw.Length == 0) return null;
        // For example, "  Mosque Sunset " becomes "mosque sunset", and a 100-character query keeps
        // its first 80 characters.
        return raw.Length <= 80 ? raw : raw[..80];
    }

    // Picks: smallest "hd" rendition, else largest "sd", else smallest mp4.
    private static PexelsVideoFile? PickBestFile(List<PexelsVideoFile> files)
    {
        // Only MP4 entries with a link are candidates. An empty result returns null, which callers
        // report as not downloadable.
        var mp4 = files.Where(f => f.FileType == "video/mp4" && !string.IsNullOrEmpty(f.Link)).ToList();
        if (mp4.Count == 0) return null;
        // For example, hd renditions at 1920x1080 and 1280x720 give 1280x720, the smaller area. A
        // missing width or height counts as 9999 in the ascending sorts and 0 in the sd sort, so
        // unsized files sort after typical sized ones. The last fallback covers MP4s whose quality
        // is neither hd nor sd.
        return mp4.Where(f => f.Quality == "hd")
                  .OrderBy(f => (f.Width ?? 9999) * (f.Height ?? 9999))
                  .FirstOrDefault()
            ?? mp4.Where(f => f.Quality == "sd")
                  .OrderByDescending(f => (f.Width ?? 0) * (f.Height ?? 0))
                  .FirstOrDefault()
            ?? mp4.OrderBy(f => (f.Width ?? 9999) * (f.Height ?? 9999)).FirstOrDefault();
    }
}
