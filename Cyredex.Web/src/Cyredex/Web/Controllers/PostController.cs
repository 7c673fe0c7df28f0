/*
 * Handles the whole life of a user's text-card or video post, from the form to the finished file.
 * The Create POST validates input by post kind, may save an uploaded video, stores a TextPost row
 * as Pending and queues PostGenerationJob with only the new id. The Status page and the JSON
 * endpoint then read the row back for the owner, and Delete removes its files before the row.
 * Preview draws the same kind of card as a PNG without saving anything. The background and
 * watermark lists and lookups all take the organization from ICurrentOrgContext, so only assets
 * visible to that membership are offered or used.
 */
using Cyredex.Application.Interfaces;
using Cyredex.Infrastructure.Jobs;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.ViewModels;
using Hangfire;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;
using Cyredex.Web.Authorization;
using Microsoft.AspNetCore.Http;

namespace Cyredex.Web.Controllers;

[Authorize]
public class PostController : Controller
{
    /// <summary>
    /// Case-insensitive, so ".MP4" and ".mp4" are both accepted; checked only against uploaded
    /// source videos.
    /// </summary>
    private static readonly HashSet<string> VideoExts = new(StringComparer.OrdinalIgnoreCase)
    { ".mp4", ".mov", ".mkv", ".webm", ".avi", ".mpg", ".m4v", ".3gp", ".flv", ".ts", ".wmv" };
    /// <summary>
    /// Used only to mark background options as videos for the picker, while ImageExts limits
    /// Preview photo backgrounds to still images.
    /// </summary>
    private static readonly HashSet<string> BgVideoExts = new(StringComparer.OrdinalIgnoreCase)
    { ".mp4", ".webm", ".mov" };
    private static readonly HashSet<string> ImageExts = new(StringComparer.OrdinalIgnoreCase)
    { ".jpg", ".jpeg", ".png", ".webp" };
    /// <summary>
    /// 200 × 1024 × 1024 = 209,715,200 bytes, the same number given to RequestSizeLimit on the
    /// Create POST; change both together.
    /// </summary>
    private const long MaxUploadBytes = 200L * 1024 * 1024;

    private readonly AppDbContext _db;
    private readonly IWebHostEnvironment _env;
    private readonly IPostCardRenderer _cardRenderer;
    private readonly ICurrentOrgContext _orgContext;

    public PostController(AppDbContext dbContext, IWebHostEnvironment env, IPostCardRenderer cardRenderer, ICurrentOrgContext orgContext)
    {
        _db = dbContext;
        _env = env;
        _cardRenderer = cardRenderer;
        _orgContext = orgContext;
    }

    [HttpGet]
    public async Task<IActionResult> Create()
    {
        // The option lists are not posted back with the form, so they are loaded here and loaded
        // again whenever an invalid POST re-renders the view.
        var model = new CreatePostViewModel { Backgrounds = await BuildBackgroundListAsync(), Watermarks = await BuildWatermarkListAsync() };
        return View(model);
    }

    [HttpPost, ValidateAntiForgeryToken, RequestSizeLimit(209_715_200)]
    public async Task<IActionResult> Create(CreatePostViewModel model)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);

        // Every post starts as Pending with OutputHeight 1920; the queued job is what moves it on
        // from Pending.
        var post = new Domain.Entities.TextPost
        {
            UserId = userId,
            SessionId = HttpContext.Session.Id,
            Kind = model.Kind,
            Aspect = model.Aspect,
            StyleKey = model.StyleKey,
            Status = Domain.Enums.VideoStatus.Pending,
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow,
            OutputHeight = 1920,
        };

        // Validation errors are recorded but fields are still copied, because nothing is saved
        // unless ModelState is valid at the end.
        if (model.Kind == Domain.Enums.PostKind.TextCard)
        {
            if (string.IsNullOrWhiteSpace(model.BodyText)) ModelState.AddModelError(nameof(model.BodyText), "Shkruaj tekstin që do të shfaqet.");
            post.BodyText = (model.BodyText ?? string.Empty).Trim();
            post.Attribution = string.IsNullOrWhiteSpace(model.Attribution) ? null : model.Attribution.Trim();
            post.Translator = string.IsNullOrWhiteSpace(model.Translator) ? null : model.Translator.Trim();
            post.OutputKind = model.OutputKind;
            post.BackgroundAssetId = model.BackgroundAssetId;
            post.TextColor = string.IsNullOrWhiteSpace(model.TextColor) ? null : model.TextColor.Trim();
            post.TextBackdrop = NormalizeBackdrop(model.TextBackdrop);
            post.WatermarkAssetId = model.WatermarkAssetId;
            // Out-of-range values are clamped, not rejected: 45 seconds becomes 30, 0 becomes 3,
            // and a scale of 3.0 becomes 2.0.
            post.VideoDurationSec = Math.Clamp(model.VideoDurationSec, 3, 30);
            post.FontScale = Math.Clamp(model.FontScale, 0.5f, 2.0f);
        }
        else
        {
            post.SubtitleStyleKey = model.SubtitleStyleKey;
            post.BlurredPad = model.BlurredPad;
            post.SourceType = model.SourceType;

            // A YouTube post needs only a URL, while any other source needs an uploaded file.
            if (model.SourceType == Domain.Enums.AudioSourceType.YouTube)
            {
                if (string.IsNullOrWhiteSpace(model.YoutubeUrl) || !IsValidYoutubeUrl(model.YoutubeUrl))
                    ModelState.AddModelError(nameof(model.YoutubeUrl), "Vendos një link të vlefshëm YouTube.");
                post.YoutubeUrl = model.YoutubeUrl?.Trim();
            }
            else
            {
                var file = model.SourceVideo;
                // The checks run in order (missing or empty, then extension, then size), so only
                // the first failure is reported, and the file is written to disk only when all
                // three pass.
                if (file is null || file.Length == 0)
                    ModelState.AddModelError(nameof(model.SourceVideo), "Ngarko një video.");
                else if (!VideoExts.Contains(Path.GetExtension(file.FileName)))
                    ModelState.AddModelError(nameof(model.SourceVideo), "Formati i videos nuk mbështetet.");
                else if (file.Length > MaxUploadBytes)
                    ModelState.AddModelError(nameof(model.SourceVideo), "Videoja është shumë e madhe (max 200 MB).");
                else
                    post.SourceVideoPath = await SaveUploadAsync(file, userId);
            }
        }

        // On failure the view is shown again with the same model and its messages, with no row or
        // job created.
        if (!ModelState.IsValid)
        {
            model.Backgrounds = await BuildBackgroundListAsync();
            model.Watermarks = await BuildWatermarkListAsync();
            return View(model);
        }

        _db.TextPosts.Add(post);
        // Saving first gives post.Id its database value, which the job and the redirect both need.
        await _db.SaveChangesAsync();
        // Only the id is sent to the job, so the job reads the stored row and not this in-memory
        // object.
        BackgroundJob.Enqueue<PostGenerationJob>(HangfireQueues.Local, j => j.ExecuteAsync(post.Id));

        return RedirectToAction(nameof(Status), new { id = post.Id });
    }

    [HttpGet]
    public async Task<IActionResult> Status(int id)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        // Matching on both id and owner means another user's post gives the same 404 as a missing
        // one.
        var post = await _db.TextPosts.AsNoTracking().FirstOrDefaultAsync(p => p.Id == id && p.UserId == userId);
        if (post is null) return NotFound();
        return View(post);
    }

    [HttpGet("/api/post-status/{id:int}")]
    public async Task<IActionResult> ApiStatus(int id)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        var post = await _db.TextPosts.AsNoTracking().FirstOrDefaultAsync(p => p.Id == id && p.UserId == userId);
        if (post is null) return NotFound();
        // JSON for polling the status page; isStill is true for "/out/a.png" and false for an .mp4
        // or a null path.
        return Json(new
        {
            status = post.Status.ToString(),
            outputPath = post.OutputFilePath,
            thumbnailPath = post.ThumbnailPath,
            error = post.ErrorMessage,
            isStill = post.OutputFilePath?.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ?? false,
        });
    }

    [HttpGet]
    public async Task<IActionResult> MyPosts()
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        // Newest first, capped at 100 rows.
        var posts = await _db.TextPosts.AsNoTracking()
            .Where(p => p.UserId == userId)
            .OrderByDescending(p => p.CreatedAt)
            .Take(100)
            .ToListAsync();
        return View(posts);
    }

    [HttpPost, ValidateAntiForgeryToken]
    public async Task<IActionResult> Delete(int id)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        // Loaded with tracking, because Remove needs a tracked entity.
        var post = await _db.TextPosts.FirstOrDefaultAsync(p => p.Id == id && p.UserId == userId);
        if (post is null) return NotFound();
        // Files are removed before the row; DeleteWebFile swallows its errors, so a failed file
        // delete does not stop the row from being removed.
        DeleteWebFile(post.OutputFilePath);
        DeleteWebFile(post.ThumbnailPath);
        _db.TextPosts.Remove(post);
        await _db.SaveChangesAsync();
        return RedirectToAction(nameof(MyPosts));
    }

    /// <summary>
    /// Render a post-card preview and stream it as PNG (WYSIWYG in the browser).
    /// An optional photo background and watermark are applied as in the final output.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> Preview(string style, string text, string attr, string translator, Domain.Enums.PostAspect aspect = Domain.Enums.PostAspect.Vertical9x16,
        string? color = null, float scale = 1f, int? bg = null, string? backdrop = null, int? wm = null, CancellationToken ct = default)
    {
        var def = Cyredex.Application.PostStyles.PostStyleCatalog.Get(style);
        var fontPath = Path.Combine(_env.WebRootPath, "fonts", Cyredex.Infrastructure.Rendering.RenderAssetMap.FontFileName(def.FontFamily));
        // Preview size by aspect: Square 720×720, Portrait4x5 720×900, and Vertical9x16 or any
        // other value 720×1280.
        var (w, h) = aspect switch { Domain.Enums.PostAspect.Square1x1 => (720, 720), Domain.Enums.PostAspect.Portrait4x5 => (720, 900), _ => (720, 1280) };
        var bgPath = await ResolvePhotoBackgroundAsync(bg);

        var png = await _cardRenderer.RenderAsync(new Cyredex.Application.DTOs.PostCardOptions
        {
            Width = w, Height = h,
            StyleKey = def.Key,
            BodyText = string.IsNullOrWhiteSpace(text) ? "Shkruaj tekstin këtu…" : text,
            Attribution = attr,
            Translator = translator,
            FontPath = fontPath,
            TextColorOverride = string.IsNullOrWhiteSpace(color) ? null : color,
            FontScale = Math.Clamp(scale, 0.5f, 2.0f),
            TextBackdrop = NormalizeBackdrop(backdrop),
            BasePhotoPath = bgPath,
            WatermarkPath = await ResolveWatermarkImageAsync(wm),
            Transparent = false,
        }, ct);

        // no-store stops the browser from reusing an old image when the same URL is requested
        // again.
        Response.Headers.CacheControl = "no-store";
        return File(png, "image/png");
    }

    /// <summary>
    /// Returns null when there is no id, no active row visible to the organization, a non-image
    /// extension (so video backgrounds give none) or no file on disk. Shared rows with a null
    /// UserId are visible to every organization.
    /// </summary>
    private async Task<string?> ResolvePhotoBackgroundAsync(int? bgId)
    {
        if (bgId is null) return null;
        var m = await _orgContext.GetMembershipAsync();
        var organizationId = m.OrganizationId;
        var bg = await _db.BackgroundAssets.AsNoTracking().FirstOrDefaultAsync(b => b.Id == bgId && b.IsActive && (b.UserId == null || b.OrganizationId == organizationId));
        if (bg is null || !ImageExts.Contains(Path.GetExtension(bg.FileName))) return null;
        var path = Path.Combine(_env.WebRootPath, "backgrounds", bg.FileName);
        return System.IO.File.Exists(path) ? path : null;
    }

    /// <summary>
    /// Only the organization's active watermarks, default ones first and then by name. The browser
    /// URL is built from UserId and FileName, the same layout ResolveWatermarkImageAsync reads from
    /// disk.
    /// </summary>
    private async Task<List<PostWatermarkOption>> BuildWatermarkListAsync()
    {
        var m = await _orgContext.GetMembershipAsync();
        var organizationId = m.OrganizationId;
        var rows = await _db.WatermarkAssets.AsNoTracking()
            .Where(w => w.IsActive && w.OrganizationId == organizationId)
            .OrderByDescending(w => w.IsDefault).ThenBy(w => w.DisplayName)
            .Select(w => new { w.Id, w.DisplayName, w.UserId, w.FileName })
            .ToListAsync();
        return rows.Select(w => new PostWatermarkOption(w.Id, w.DisplayName, $"/assets/watermarks/{w.UserId}/{w.FileName}")).ToList();
    }

    /// <summary>
    /// Uses the same organization and IsActive filter as the list, then returns an absolute path
    /// under wwwroot/assets/watermarks, or null if the file is missing.
    /// </summary>
    private async Task<string?> ResolveWatermarkImageAsync(int? wmId)
    {
        if (wmId is null) return null;
        var m = await _orgContext.GetMembershipAsync();
        var organizationId = m.OrganizationId;
        var wm = await _db.WatermarkAssets.AsNoTracking().FirstOrDefaultAsync(w => w.Id == wmId && w.IsActive && w.OrganizationId == organizationId);
        if (wm is null) return null;
        var path = Path.Combine(_env.WebRootPath, "assets", "watermarks", wm.UserId, wm.FileName);
        return System.IO.File.Exists(path) ? path : null;
    }

    /// <summary>
    /// Same visibility rule as ResolvePhotoBackgroundAsync; each option carries a flag that is true
    /// when its extension is in BgVideoExts.
    /// </summary>
    private async Task<List<PostBackgroundOption>> BuildBackgroundListAsync()
    {
        var m = await _orgContext.GetMembershipAsync();
        var organizationId = m.OrganizationId;
        var rows = await _db.BackgroundAssets.AsNoTracking()
            .Where(b => b.IsActive && (b.UserId == null || b.OrganizationId == organizationId))
            .OrderBy(b => b.DisplayName)
            .Select(b => new { b.Id, b.DisplayName, b.FileName })
            .ToListAsync();
        return rows.Select(b => new PostBackgroundOption(
            b.Id, b.DisplayName, b.FileName, BgVideoExts.Contains(Path.GetExtension(b.FileName)))).ToList();
    }

    /// <summary>
    /// Writes to wwwroot/post-uploads/{userId or "anon"} under a new GUID name that keeps the
    /// uploaded extension, so two files with the same name cannot overwrite each other. Returns an
    /// absolute file path, not a web path.
    /// </summary>
    private async Task<string> SaveUploadAsync(IFormFile file, string? userId)
    {
        var dir = Path.Combine(_env.WebRootPath, "post-uploads", userId ?? "anon");
        // CreateDirectory does nothing if the folder already exists, so repeated uploads are fine.
        Directory.CreateDirectory(dir);
        var name = $"{Guid.NewGuid():N}{Path.GetExtension(file.FileName)}";
        var full = Path.Combine(dir, name);
        await using var fs = System.IO.File.Create(full);
        await file.CopyToAsync(fs);
        return full;
    }

    private void DeleteWebFile(string? webPath)
    {
        if (string.IsNullOrWhiteSpace(webPath)) return;
        try
        {
            // "/outputs/a.mp4" becomes "outputs/a.mp4" with the platform separator. The leading
            // slash must go because Path.Combine drops the web root when the second part is
            // rooted.
            var rel = webPath.TrimStart('/', '\\').Replace('/', Path.DirectorySeparatorChar);
            var full = Path.Combine(_env.WebRootPath, rel);
            if (System.IO.File.Exists(full)) System.IO.File.Delete(full);
        }
        catch { /* best effort */ }
    }

    /// <summary>
    /// Trimmed and compared without case: " DARK " gives "Dark", while null, empty or any unknown
    /// value gives "Auto".
    /// </summary>
    private static string NormalizeBackdrop(string? value) => (value?.Trim().ToLowerInvariant()) switch
    {
        "none" => "None",
        "dark" => "Dark",
        "light" => "Light",
        _ => "Auto",
    };

    private static bool IsValidYoutubeUrl(string url)
        => System.Text.RegularExpressions.Regex.IsMatch(url,
            @"^(https?://)?(www\.)?(youtube\.com/(watch\?.*v=|shorts/|live/)|youtu\.be/)[\w\-]{11}",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
}
