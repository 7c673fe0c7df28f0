/*
 * Lets organization members manage site items (articles, videos and books): list them, fill in a
 * studio form, save, publish or unpublish, and delete. Create can prefill the form from a finished
 * video request or text post, and Save looks that source up again before it builds or updates the
 * SiteItem. On save, the chosen media and cover files are either uploaded or copied into
 * wwwroot/content, and only then is the database saved. Items are scoped to the current
 * organization through GetOrgIdAsync. Video sources must belong to the user or the organization,
 * while text posts must belong to the user. DeleteWebFile removes only paths under /content/, so
 * generated output files that a form merely referenced stay on disk.
 */
using System.Security.Claims;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.Authorization;
using Cyredex.Web.Helpers;
using Cyredex.Web.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Cyredex.Web.Controllers;

/// <summary>Publish pages, videos and books to the public site.</summary>
[Authorize(Policy = AuthorizationPolicies.RequireVideoCreatorOrAbove)]
public class ContentController : Controller
{
    /// <summary>
    /// Cover image extensions, compared case-insensitively against Path.GetExtension, so ".JPG"
    /// passes as well as ".jpg".
    /// </summary>
    private static readonly HashSet<string> ImageExts = new(StringComparer.OrdinalIgnoreCase)
        { ".jpg", ".jpeg", ".png", ".webp" };
    /// <summary>
    /// Extensions accepted for uploaded video media, also compared case-insensitively.
    /// </summary>
    private static readonly HashSet<string> VideoExts = new(StringComparer.OrdinalIgnoreCase)
        { ".mp4", ".webm", ".m4v" };

    private readonly AppDbContext _db;
    private readonly IWebHostEnvironment _env;
    private readonly ICurrentOrgContext _orgContext;
    private readonly ILogger<ContentController> _logger;

    /// <summary>Upload cap — large enough for short videos.</summary>
    private const long MaxUploadBytes = 250L * 1024 * 1024;
    /// <summary>
    /// 10 MiB, which is 10,485,760 bytes. ValidateFiles checks it per cover file, inside the larger
    /// request limit.
    /// </summary>
    private const long MaxImageBytes = 10 * 1024 * 1024;

    public ContentController(
        AppDbContext dbContext,
        IWebHostEnvironment env,
        ICurrentOrgContext orgContext,
        ILogger<ContentController> logger)
    {
        _db = dbContext;
        _env = env;
        _orgContext = orgContext;
        _logger = logger;
    }

    [HttpGet]
    public async Task<IActionResult> Index(SiteItemKind? kind)
    {
        var orgId = await GetOrgIdAsync();

        // This is a read-only listing, so entities are not tracked. The organization filter keeps
        // other organizations' items out.
        var q = _db.SiteItems.AsNoTracking().Where(s => s.OrganizationId == orgId);
        if (kind is not null)
            q = q.Where(s => s.Kind == kind);

        // Newest items come first, and the list is capped at 300 whatever the filter.
        var items = await q.OrderByDescending(s => s.CreatedAt)
            .Take(300)
            .ToListAsync();

        return View(new SiteContentIndexViewModel { Items = items, Filter = kind });
    }

    /// <summary>Studio: new item. <paramref name="fromVideo"/> publishes a finished video; <paramref name="fromPost"/> publishes a visual or hadith post.</summary>
    [HttpGet]
    public async Task<IActionResult> Create(SiteItemKind kind = SiteItemKind.Article, int? fromVideo = null, int? fromPost = null)
    {
        // The kind from the query string is used only for a blank form; either source below
        // overrides it.
        var vm = new SiteItemFormViewModel { Kind = kind };

        if (fromVideo is { } vid)
        {
            var v = await FindOwnVideoAsync(vid);
            if (v is null) return NotFound();

            vm.Kind = SiteItemKind.Video;
            vm.SourceVideoRequestId = v.Id;
            // This is the fallback title when the video has none. For example, surah 2 with ayahs
            // 255 to 257 gives "Sure 2, ajeti 255–257", and when AyahNumberEnd is not greater than
            // AyahNumber the range suffix is dropped.
            vm.Title = string.IsNullOrWhiteSpace(v.VideoTitle)
                ? (v.ContentType == ContentType.Hadith ? "Hadith" : $"Sure {v.SurahNumber}, ajeti {v.AyahNumber}" + (v.AyahNumberEnd > v.AyahNumber ? $"–{v.AyahNumberEnd}" : ""))
                : v.VideoTitle.Trim();
            vm.Author = v.UploadedReciterName;
            vm.ExistingMediaPath = v.OutputFilePath;
            // The thumbnail is found by the naming pattern thumb_{id}.jpg and is offered only if
            // that file exists on disk.
            vm.ExistingCoverPath = WebFileExists($"/generated/thumb_{v.Id}.jpg") ? $"/generated/thumb_{v.Id}.jpg" : null;
        }
        else if (fromPost is { } pid)
        {
            var p = await FindOwnPostAsync(pid);
            if (p is null) return NotFound();

            // Only an .mp4 output counts as video. Any other output, or none, makes the post an
            // article whose output file becomes the cover.
            var isVideo = p.OutputFilePath?.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase) ?? false;
            vm.Kind = isVideo ? SiteItemKind.Video : SiteItemKind.Article;
            vm.SourceTextPostId = p.Id;
            vm.Title = FirstWords(p.BodyText, 10);
            vm.Body = isVideo ? null : p.BodyText;
            vm.Summary = isVideo ? FirstWords(p.BodyText, 40) : null;
            // Strips leading em dashes, hyphens and spaces, so "— Name" becomes "Name".
            vm.Author = p.Attribution?.TrimStart('—', '-', ' ');
            vm.ExistingMediaPath = isVideo ? p.OutputFilePath : null;
            vm.ExistingCoverPath = isVideo ? p.ThumbnailPath : (p.OutputFilePath ?? p.ThumbnailPath);
        }

        // Create and Edit share the Edit view. A null Id is what later tells Save to insert a new
        // item.
        return View("Edit", vm);
    }

    [HttpGet]
    public async Task<IActionResult> Edit(int id)
    {
        // The lookup is scoped to the organization, so an id from another organization answers 404
        // instead of exposing the item.
        var item = await FindOwnItemAsync(id);
        if (item is null) return NotFound();

        return View(new SiteItemFormViewModel
        {
            Id = item.Id,
            Kind = item.Kind,
            Title = item.Title,
            Summary = item.Summary,
            Body = item.Body,
            Author = item.Author,
            IsPublished = item.IsPublished,
            IsFeatured = item.IsFeatured,
            AllowDownload = item.AllowDownload,
            ExistingCoverPath = item.CoverPath,
            ExistingMediaPath = item.MediaPath,
            Slug = item.Slug
        });
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    [RequestSizeLimit(MaxUploadBytes)]
    [RequestFormLimits(MultipartBodyLengthLimit = MaxUploadBytes)]
    public async Task<IActionResult> Save(SiteItemFormViewModel model)
    {
        SiteItem? item = null;
        if (model.Id is { } existingId)
        {
            item = await FindOwnItemAsync(existingId);
            if (item is null) return NotFound();
            // An existing item keeps its stored kind, whatever kind the form posts.
            model.Kind = item.Kind;
        }

        VideoRequest? sourceVideo = null;
        // Source ids matter only when creating. On an edit, any posted SourceVideoRequestId or
        // SourceTextPostId is ignored.
        if (item is null && model.SourceVideoRequestId is { } srcVid)
        {
            sourceVideo = await FindOwnVideoAsync(srcVid);
            if (sourceVideo is null) return NotFound();
        }

        TextPost? sourcePost = null;
        if (item is null && model.SourceTextPostId is { } srcPostId)
        {
            sourcePost = await FindOwnPostAsync(srcPostId);
            if (sourcePost is null) return NotFound();
        }

        // Adds ModelState errors only; nothing is written until validation passes.
        ValidateFiles(model, item, sourceVideo, sourcePost);

        // An article built from a text post may have an empty body.
        if (model.Kind == SiteItemKind.Article && string.IsNullOrWhiteSpace(model.Body) && sourcePost is null)
            ModelState.AddModelError(nameof(model.Body), "Shkruaj tekstin e shkrimit.");

        if (!ModelState.IsValid)
        {
            // Stored paths are preferred over the posted ones, so the redisplayed form shows what
            // the item really holds.
            model.ExistingCoverPath = item?.CoverPath ?? model.ExistingCoverPath;
            model.ExistingMediaPath = item?.MediaPath ?? model.ExistingMediaPath;
            model.Slug = item?.Slug;
            return View("Edit", model);
        }

        // Captured before item is assigned below, because later branches need to know whether this
        // was an insert.
        var isNew = item is null;
        if (item is null)
        {
            item = new SiteItem
            {
                Kind = model.Kind,
                OrganizationId = await GetOrgIdAsync(),
                CreatedByUserId = User.FindFirstValue(ClaimTypes.NameIdentifier),
                CreatedAt = DateTime.UtcNow,
                Slug = await UniqueSlugAsync(model.Title),
                SourceVideoRequestId = sourceVideo?.Id,
                SourceTextPostId = sourcePost?.Id
            };
            _db.SiteItems.Add(item);
        }

        item.Title = model.Title.Trim();
        item.Summary = NullIfBlank(model.Summary);
        // An article body is trimmed but kept even when empty (""), whereas the other kinds turn a
        // blank body into null.
        item.Body = model.Kind == SiteItemKind.Article
            ? model.Body?.Trim()
            : NullIfBlank(model.Body);
        item.Author = NullIfBlank(model.Author);
        item.IsFeatured = model.IsFeatured;
        // Download can only be enabled for books; for other kinds it is always stored as false.
        item.AllowDownload = model.Kind == SiteItemKind.Book && model.AllowDownload;

        // The ??= operator keeps the first publication date, so unpublishing and publishing again
        // does not reset it.
        if (model.IsPublished && !item.IsPublished)
            item.PublishedAt ??= DateTime.UtcNow;
        item.IsPublished = model.IsPublished;
        item.UpdatedAt = DateTime.UtcNow;

        var folder = model.Kind switch { SiteItemKind.Book => "books", SiteItemKind.Video => "videos", _ => "articles" };

        // The new file is written before the old one is deleted, so a failed write leaves the
        // previous media in place.
        if (model.MediaFile is { Length: > 0 })
        {
            var newMedia = await SaveUploadAsync(model.MediaFile, folder);
            DeleteWebFile(item.MediaPath);
            item.MediaPath = newMedia;
        }
        else if (isNew && sourceVideo?.OutputFilePath is { } srcVideoPath)
        {
            // The source output is copied rather than referenced, so deleting the item never
            // removes the generated file. If the source has vanished, CopyWebFile returns null and
            // MediaPath stays null.
            item.MediaPath = CopyWebFile(srcVideoPath, folder);
        }
        else if (isNew && sourcePost?.OutputFilePath is { } srcPostPath && model.Kind == SiteItemKind.Video)
        {
            item.MediaPath = CopyWebFile(srcPostPath, folder);
        }

        // Cover precedence is: a new upload, then an explicit removal, then (for new items only)
        // the video thumbnail, then the post's image.
        if (model.CoverFile is { Length: > 0 })
        {
            var newCover = await SaveUploadAsync(model.CoverFile, "covers");
            DeleteWebFile(item.CoverPath);
            item.CoverPath = newCover;
        }
        else if (model.RemoveCover)
        {
            DeleteWebFile(item.CoverPath);
            item.CoverPath = null;
        }
        else if (isNew && sourceVideo is not null && WebFileExists($"/generated/thumb_{sourceVideo.Id}.jpg"))
        {
            item.CoverPath = CopyWebFile($"/generated/thumb_{sourceVideo.Id}.jpg", "covers");
        }
        else if (isNew && sourcePost is not null)
        {
            // Mirrors Create: a video post uses its thumbnail, and an image post uses its output
            // file, falling back to the thumbnail.
            var fromPost = model.Kind == SiteItemKind.Video
                ? sourcePost.ThumbnailPath
                : (sourcePost.OutputFilePath ?? sourcePost.ThumbnailPath);
            if (fromPost is not null && WebFileExists(fromPost))
                item.CoverPath = CopyWebFile(fromPost, "covers");
        }

        // Files were already written or deleted above, so they are not rolled back if this save
        // throws.
        await _db.SaveChangesAsync();

        TempData["SiteMessage"] = item.IsPublished
            ? $"\"{item.Title}\" është publikuar në faqe."
            : $"\"{item.Title}\" u ruajt si draft.";
        // Returns to the list filtered to the item's kind.
        return RedirectToAction(nameof(Index), new { kind = item.Kind });
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> TogglePublish(int id)
    {
        var item = await FindOwnItemAsync(id);
        if (item is null) return NotFound();

        // Flipping keeps PublishedAt when unpublishing, and it is only filled in if still null.
        item.IsPublished = !item.IsPublished;
        if (item.IsPublished)
            item.PublishedAt ??= DateTime.UtcNow;
        item.UpdatedAt = DateTime.UtcNow;
        await _db.SaveChangesAsync();

        TempData["SiteMessage"] = item.IsPublished
            ? $"\"{item.Title}\" është publikuar në faqe."
            : $"\"{item.Title}\" u hoq nga faqja.";
        return RedirectToAction(nameof(Index), new { kind = item.Kind });
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Delete(int id)
    {
        var item = await FindOwnItemAsync(id);
        if (item is null) return NotFound();

        // Only copies under /content/ are removed, and file errors are logged rather than thrown,
        // so the row is still deleted.
        DeleteWebFile(item.MediaPath);
        DeleteWebFile(item.CoverPath);
        _db.SiteItems.Remove(item);
        await _db.SaveChangesAsync();

        TempData["SiteMessage"] = $"\"{item.Title}\" u fshi.";
        return RedirectToAction(nameof(Index), new { kind = item.Kind });
    }

    // ---------------- files ----------------

    private void ValidateFiles(SiteItemFormViewModel model, SiteItem? existing, VideoRequest? sourceVideo, TextPost? sourcePost)
    {
        // Media counts as present from an upload, the existing item, a source video's output, or a
        // post output, but a post output counts only for a Video item.
        var hasMedia = model.MediaFile is { Length: > 0 }
            || existing?.MediaPath is not null
            || sourceVideo?.OutputFilePath is not null
            || (sourcePost?.OutputFilePath is not null && model.Kind == SiteItemKind.Video);

        // An upload is checked against the kind. Articles reject any media file and should carry a
        // cover image instead.
        if (model.MediaFile is { Length: > 0 } mediaFile)
        {
            var ext = Path.GetExtension(mediaFile.FileName);
            if (model.Kind == SiteItemKind.Book && !IsPdf(mediaFile))
                ModelState.AddModelError(nameof(model.MediaFile), "Libri duhet të jetë skedar PDF.");
            else if (model.Kind == SiteItemKind.Video && !VideoExts.Contains(ext))
                ModelState.AddModelError(nameof(model.MediaFile), "Video duhet të jetë MP4 ose WebM.");
            else if (model.Kind == SiteItemKind.Article)
                ModelState.AddModelError(nameof(model.MediaFile), "Shkrimi nuk ka skedar kryesor — përdor foton e kopertinës.");
        }
        else if (!hasMedia && model.Kind == SiteItemKind.Book)
            ModelState.AddModelError(nameof(model.MediaFile), "Zgjidh PDF-në e librit.");
        else if (!hasMedia && model.Kind == SiteItemKind.Video)
            ModelState.AddModelError(nameof(model.MediaFile), "Zgjidh videon (MP4 ose WebM).");

        // The extension is checked first, and the size only when the extension is allowed.
        if (model.CoverFile is { Length: > 0 } coverPost)
        {
            if (!ImageExts.Contains(Path.GetExtension(coverPost.FileName)))
                ModelState.AddModelError(nameof(model.CoverFile), "Kopertina duhet të jetë JPG, PNG ose WebP.");
            else if (coverPost.Length > MaxImageBytes)
                ModelState.AddModelError(nameof(model.CoverFile), "Kopertina mund të jetë deri në 10 MB.");
        }
    }

    /// <summary>Reads the first bytes — we never trust the browser content type.</summary>
    private static bool IsPdf(IFormFile file)
    {
        if (!Path.GetExtension(file.FileName).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
            return false;
        // Both the extension and the first four bytes must match. A file shorter than four bytes
        // reads fewer bytes and fails.
        using var s = file.OpenReadStream();
        Span<byte> header = stackalloc byte[4];
        return s.Read(header) == 4 && header.SequenceEqual("%PDF"u8);
    }

    private async Task<string> SaveUploadAsync(IFormFile file, string folder)
    {
        // The original file name is discarded, and only its lowercased extension is kept.
        var ext = Path.GetExtension(file.FileName).ToLowerInvariant();
        var dir = Path.Combine(_env.WebRootPath, "content", folder);
        Directory.CreateDirectory(dir);

        // The "N" format gives 32 hex digits with no dashes, so names are unique and carry nothing
        // from the user.
        var name = $"{Guid.NewGuid():N}{ext}";
        await using (var fs = System.IO.File.Create(Path.Combine(dir, name)))
            await file.CopyToAsync(fs);

        // Returns a web path with forward slashes; ToFullPath turns it back into a disk path.
        return "/content/" + folder + "/" + name;
    }

    /// <summary>Copies a generated output file into wwwroot/content.</summary>
    private string? CopyWebFile(string webPath, string folder)
    {
        // webPath is relative to the web root, for example "/generated/thumb_5.jpg".
        var src = ToFullPath(webPath);
        if (!System.IO.File.Exists(src))
        {
            _logger.LogWarning("Publish to site: source file {Path} is missing", webPath);
            return null;
        }

        var dir = Path.Combine(_env.WebRootPath, "content", folder);
        Directory.CreateDirectory(dir);
        // The copy takes a new random name, with the source extension lowercased.
        var name = $"{Guid.NewGuid():N}{Path.GetExtension(src).ToLowerInvariant()}";
        System.IO.File.Copy(src, Path.Combine(dir, name));
        return "/content/" + folder + "/" + name;
    }

    /// <summary>Removes our own copies only — never an output file we merely referenced.</summary>
    private void DeleteWebFile(string? webPath)
    {
        // This guard limits deletion to files this controller placed under /content/.
        if (string.IsNullOrWhiteSpace(webPath) || !webPath.StartsWith("/content/")) return;
        try
        {
            var full = ToFullPath(webPath);
            if (System.IO.File.Exists(full)) System.IO.File.Delete(full);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not delete site file {Path}", webPath);
        }
    }

    private bool WebFileExists(string webPath) => System.IO.File.Exists(ToFullPath(webPath));

    /// <summary>
    /// Leading slashes are trimmed so Path.Combine does not treat the path as rooted;
    /// "/content/books/a.pdf" becomes {WebRootPath}/content/books/a.pdf.
    /// </summary>
    private string ToFullPath(string webPath) => Path.Combine(_env.WebRootPath,
        webPath.TrimStart('/', '\\').Replace('/', Path.DirectorySeparatorChar));

    private async Task<string> UniqueSlugAsync(string title)
    {
        // The numeric suffix grows until no item anywhere holds the slug, for example "title",
        // then "title-2", then "title-3". The check is not limited to one organization.
        var baseSlug = SiteContent.Slugify(title);
        var slug = baseSlug;
        var n = 2;
        while (await _db.SiteItems.AnyAsync(s => s.Slug == slug))
            slug = $"{baseSlug}-{n++}";
        return slug;
    }

    /// <summary>
    /// Passes the request's abort token, so the membership lookup stops if the client disconnects.
    /// </summary>
    private async Task<int> GetOrgIdAsync()
        => (await _orgContext.GetMembershipAsync(HttpContext.RequestAborted)).OrganizationId;

    private async Task<SiteItem?> FindOwnItemAsync(int id)
    {
        var orgId = await GetOrgIdAsync();
        return await _db.SiteItems.FirstOrDefaultAsync(s => s.Id == id && s.OrganizationId == orgId);
    }

    private async Task<VideoRequest?> FindOwnVideoAsync(int id)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        var orgId = await GetOrgIdAsync();
        // Only completed requests with an output file qualify, owned either by this user or by the
        // current organization.
        return await _db.VideoRequests.AsNoTracking()
            .FirstOrDefaultAsync(v => v.Id == id
                && v.Status == VideoStatus.Completed
                && v.OutputFilePath != null
                && (v.UserId == userId || v.OrganizationId == orgId));
    }

    private async Task<TextPost?> FindOwnPostAsync(int id)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        // Text posts are matched only to their author, with no organization fallback.
        return await _db.TextPosts.AsNoTracking()
            .FirstOrDefaultAsync(p => p.Id == id
                && p.Status == VideoStatus.Completed
                && p.UserId == userId);
    }

    /// <summary>
    /// Blank or whitespace input becomes null; anything else is trimmed.
    /// </summary>
    private static string? NullIfBlank(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    private static string FirstWords(string text, int count)
    {
        // A null separator array splits on any whitespace, and empty entries are dropped. With
        // count 10, a 12-word text gives its first 10 words plus "…".
        var words = text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        return words.Length <= count ? string.Join(' ', words) : string.Join(' ', words.Take(count)) + "…";
    }
}
