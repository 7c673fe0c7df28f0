/*
 * Serves a signed-in member's settings page, where they manage their organization's watermark and
 * end-screen images and their own social media handles. Asset queries are scoped to the
 * organization id from the org context, while image files are stored on disk in a per-user folder
 * under the web root, and the database row keeps the generated file name. Uploads validate the
 * whole batch before writing anything, then write each file, add its row, and save once at the
 * end. Removals delete the file first and then the row. Form posts redirect to Index with a
 * TempData message, except SetDefaultWatermark, which returns JSON.
 */
using System.Security.Claims;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.Authorization;
using Cyredex.Web.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Cyredex.Web.Controllers;

/// <summary>
/// Every action requires an authenticated user, and the upload and save actions read the
/// NameIdentifier claim with the null-forgiving operator on that basis.
/// </summary>
[Authorize]
public class SettingsController : Controller
{
    private readonly AppDbContext _db;
    private readonly IWebHostEnvironment _env;
    private readonly IVideoComposerService _videoComposer;
    private readonly ICurrentOrgContext _orgContext;

    /// <summary>
    /// 6 * 1024 * 1024 = 6,291,456 bytes, and this one limit applies to both watermark and
    /// end-screen uploads.
    /// </summary>
    private const long MaxLogoBytes = 6 * 1024 * 1024;

    public SettingsController(AppDbContext dbContext, IWebHostEnvironment env, IVideoComposerService videoComposerService, ICurrentOrgContext orgContext)
    {
        _db = dbContext;
        _env = env;
        _videoComposer = videoComposerService;
        _orgContext = orgContext;
    }

    /// <summary>
    /// Files are stored at WatermarkRoot/{UserId}/{FileName}, the same layout Index uses to build
    /// each asset's /assets/watermarks/... URL; EndScreenRoot follows the same pattern.
    /// </summary>
    private string WatermarkRoot => Path.Combine(_env.WebRootPath, "assets", "watermarks");
    private string EndScreenRoot => Path.Combine(_env.WebRootPath, "assets", "end-screens");

    /// <summary>
    /// Toggles the given watermark as the organization's default and returns JSON rather than
    /// redirecting, so it suits a script-driven call.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SetDefaultWatermark(int id, [FromForm] int position)
    {
        var membership = await _orgContext.GetMembershipAsync(default);
        var orgId = membership.OrganizationId;
        var all = await _db.WatermarkAssets.Where(w => w.OrganizationId == orgId && w.IsActive).ToListAsync();
        var target = all.FirstOrDefault(w => w.Id == id);
        if (target is null) return NotFound();

        // Acts as a toggle: posting for the current default clears it, leaving the organization
        // with no default, while posting for any other watermark makes that one the default.
        var willBeDefault = !target.IsDefault;
        // Every active watermark of the organization is loaded and cleared first, so after saving
        // at most one active watermark is marked default.
        foreach (var w in all) w.IsDefault = false;
        target.IsDefault = willBeDefault;
        // Keeps the position within 0..8, so 12 becomes 8 and -3 becomes 0. When the default is
        // being cleared, the stored position is left unchanged.
        if (willBeDefault)
            target.DefaultPosition = Math.Clamp(position, 0, 8);
        await _db.SaveChangesAsync();
        return Ok(new { success = true, isDefault = target.IsDefault });
    }

    [HttpGet]
    public async Task<IActionResult> Index(CancellationToken ct)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        var membership = await _orgContext.GetMembershipAsync(ct);
        var orgId = membership.OrganizationId;

        // Ordered newest first, so the first element is the most recently uploaded watermark.
        var watermarks = await _db.WatermarkAssets
            .AsNoTracking()
            .Where(w => w.OrganizationId == orgId && w.IsActive)
            .OrderByDescending(w => w.CreatedAt)
            .Select(w => new WatermarkAssetViewModel
            {
                Id = w.Id,
                DisplayName = w.DisplayName,
                Url = $"/assets/watermarks/{w.UserId}/{w.FileName}",
                OriginalFileName = w.OriginalFileName,
                CreatedAt = w.CreatedAt
            })
            .ToListAsync(ct);

        var endScreens = await _db.EndScreenAssets
            .AsNoTracking()
            .Where(e => e.OrganizationId == orgId && e.IsActive)
            .OrderByDescending(e => e.CreatedAt)
            .Select(e => new EndScreenAssetViewModel
            {
                Id = e.Id,
                DisplayName = e.DisplayName,
                Url = $"/assets/end-screens/{e.UserId}/{e.FileName}",
                OriginalFileName = e.OriginalFileName,
                CreatedAt = e.CreatedAt
            })
            .ToListAsync(ct);

        // A user who has never saved handles has no profile row, so the view model reads each
        // handle through ?. and gets null.
        var socialProfile = await _db.SocialProfiles
            .AsNoTracking()
            .FirstOrDefaultAsync(s => s.UserId == userId, ct);

        // HasWatermark and WatermarkUrl come from the newest active watermark, or are false and
        // null when the organization has none.
        var vm = new SettingsViewModel
        {
            HasWatermark = watermarks.Count > 0,
            WatermarkUrl = watermarks.FirstOrDefault()?.Url,
            Watermarks = watermarks,
            EndScreens = endScreens,
            YoutubeHandle = socialProfile?.YoutubeHandle,
            InstagramHandle = socialProfile?.InstagramHandle,
            TikTokHandle = socialProfile?.TikTokHandle
        };

        return View(vm);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> UploadEndScreens(List<IFormFile> endScreens, CancellationToken ct)
    {
        // An empty selection, or a selection where every file has zero length, is rejected before
        // any other work.
        if (endScreens.Count == 0 || endScreens.All(f => f.Length == 0))
        {
            TempData["Error"] = "Ju lutemi zgjidhni te pakten nje end screen.";
            return RedirectToAction(nameof(Index));
        }

        // Zero-length entries mixed in with real files are dropped silently instead of failing the
        // batch.
        var validFiles = endScreens.Where(f => f.Length > 0).ToList();

        // Every file is checked before any file is written, so one oversized file or disallowed
        // extension rejects the whole batch and nothing is stored.
        foreach (var file in validFiles)
        {
            if (file.Length > MaxLogoBytes)
            {
                TempData["Error"] = $"Skedari {file.FileName} eshte mbi limitin 6 MB.";
                return RedirectToAction(nameof(Index));
            }

            var ext = Path.GetExtension(file.FileName).ToLowerInvariant();
            // The extension comes from the client-supplied file name and is lowercased first, so
            // "Logo.PNG" passes, and a name with no extension yields "" and is rejected.
            if (ext is not (".png" or ".jpg" or ".jpeg" or ".webp"))
            {
                TempData["Error"] = $"Skedari {file.FileName} nuk lejohet. Lejohen vetem PNG, JPG, WebP.";
                return RedirectToAction(nameof(Index));
            }
        }

        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        var membership = await _orgContext.GetMembershipAsync(ct);
        var orgId = membership.OrganizationId;
        var userDir = Path.Combine(EndScreenRoot, userId);
        // Creates the per-user folder on first upload and does nothing if it already exists.
        Directory.CreateDirectory(userDir);

        var uploaded = 0;

        foreach (var file in validFiles)
        {
            var ext = Path.GetExtension(file.FileName).ToLowerInvariant();
            // The "N" format gives 32 hex digits with no hyphens, so the stored name never reuses
            // the client's file name, only its extension.
            var storedName = $"{Guid.NewGuid():N}{ext}";
            var path = Path.Combine(userDir, storedName);

            await using (var stream = System.IO.File.Create(path))
                await file.CopyToAsync(stream, ct);

            // A name like ".png" has an empty stem, so the display name falls back to a fixed
            // label.
            var displayName = Path.GetFileNameWithoutExtension(file.FileName);

            _db.EndScreenAssets.Add(new EndScreenAsset
            {
                UserId = userId,
                OrganizationId = orgId,
                FileName = storedName,
                OriginalFileName = Path.GetFileName(file.FileName),
                DisplayName = string.IsNullOrWhiteSpace(displayName) ? "End screen" : displayName,
                IsActive = true,
                CreatedAt = DateTime.UtcNow
            });
            uploaded++;
        }

        // Rows for the whole batch are saved together after every file has been written.
        await _db.SaveChangesAsync(ct);
        // Picks the singular message when exactly one file was stored and the counted plural
        // message otherwise.
        TempData["Success"] = uploaded == 1
            ? "End screen u ngarkua me sukses."
            : $"{uploaded} end screen-e u ngarkuan me sukses.";
        return RedirectToAction(nameof(Index));
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Upload(List<IFormFile> logos, CancellationToken ct)
    {
        if (logos.Count == 0 || logos.All(f => f.Length == 0))
        {
            TempData["Error"] = "Ju lutemi zgjidhni te pakten nje skedar.";
            return RedirectToAction(nameof(Index));
        }

        var validLogos = logos.Where(f => f.Length > 0).ToList();

        foreach (var logo in validLogos)
        {
            if (logo.Length > MaxLogoBytes)
            {
                TempData["Error"] = $"Skedari {logo.FileName} eshte mbi limitin 6 MB.";
                return RedirectToAction(nameof(Index));
            }

            var ext = Path.GetExtension(logo.FileName).ToLowerInvariant();
            if (ext is not (".png" or ".jpg" or ".jpeg" or ".webp"))
            {
                TempData["Error"] = $"Skedari {logo.FileName} nuk lejohet. Lejohen vetem PNG, JPG, WebP.";
                return RedirectToAction(nameof(Index));
            }
        }

        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        var membership = await _orgContext.GetMembershipAsync(ct);
        var orgId = membership.OrganizationId;
        var userDir = Path.Combine(WatermarkRoot, userId);
        Directory.CreateDirectory(userDir);

        var uploaded = 0;

        foreach (var logo in validLogos)
        {
            var ext = Path.GetExtension(logo.FileName).ToLowerInvariant();
            // The upload is first written under its own GUID with a "_raw" suffix and its original
            // extension, as input for the trimming step.
            var rawPath = Path.Combine(userDir, $"{Guid.NewGuid():N}_raw{ext}");

            await using (var stream = System.IO.File.Create(rawPath))
                await logo.CopyToAsync(stream, ct);

            // Always save watermarks as PNG (lossless, alpha-capable) and trim
            // any transparent padding so the user's logo sits flush in its
            // intended corner instead of floating with whitespace on all sides.
            var storedName = $"{Guid.NewGuid():N}.png";
            var path = Path.Combine(userDir, storedName);
            try
            {
                // The composer service reads the raw file and writes the trimmed PNG to the final
                // path; only that output's name is recorded in the database.
                await _videoComposer.TrimWatermarkPaddingAsync(rawPath, path, ct);
            }
            finally
            {
                // Runs whether trimming succeeds or throws, so the raw copy does not stay on disk;
                // the path comparison keeps the output from being deleted if both paths are the
                // same.
                if (!string.Equals(rawPath, path, StringComparison.OrdinalIgnoreCase) && System.IO.File.Exists(rawPath))
                    System.IO.File.Delete(rawPath);
            }

            var displayName = Path.GetFileNameWithoutExtension(logo.FileName);

            _db.WatermarkAssets.Add(new WatermarkAsset
            {
                UserId = userId,
                OrganizationId = orgId,
                FileName = storedName,
                OriginalFileName = Path.GetFileName(logo.FileName),
                DisplayName = string.IsNullOrWhiteSpace(displayName) ? "Watermark" : displayName,
                IsActive = true,
                CreatedAt = DateTime.UtcNow
            });
            uploaded++;
        }

        await _db.SaveChangesAsync(ct);
        TempData["Success"] = uploaded == 1
            ? "Watermark u ngarkua me sukses."
            : $"{uploaded} watermark-e u ngarkuan me sukses.";
        return RedirectToAction(nameof(Index));
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Remove(int id, CancellationToken ct)
    {
        var membership = await _orgContext.GetMembershipAsync(ct);
        var orgId = membership.OrganizationId;
        // Matches on id and organization only, so any member of the organization can remove an
        // asset, including an inactive one or one uploaded by another member.
        var asset = await _db.WatermarkAssets.FirstOrDefaultAsync(w => w.Id == id && w.OrganizationId == orgId, ct);

        if (asset is null) return NotFound();

        // The path uses the uploader's UserId stored on the row, not the current user's, because
        // files live in the uploader's folder.
        var path = Path.Combine(WatermarkRoot, asset.UserId, asset.FileName);
        if (System.IO.File.Exists(path))
            System.IO.File.Delete(path);

        // A missing file is skipped and the row is still removed, so a row whose file is already
        // gone can still be cleaned up.
        _db.WatermarkAssets.Remove(asset);
        await _db.SaveChangesAsync(ct);

        TempData["Success"] = "Watermark u hoq.";
        return RedirectToAction(nameof(Index));
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> RemoveEndScreen(int id, CancellationToken ct)
    {
        var membership = await _orgContext.GetMembershipAsync(ct);
        var orgId = membership.OrganizationId;
        // Same organization-scoped lookup as Remove, applied to end-screen assets and their
        // folder.
        var asset = await _db.EndScreenAssets.FirstOrDefaultAsync(e => e.Id == id && e.OrganizationId == orgId, ct);

        if (asset is null) return NotFound();

        var path = Path.Combine(EndScreenRoot, asset.UserId, asset.FileName);
        if (System.IO.File.Exists(path))
            System.IO.File.Delete(path);

        _db.EndScreenAssets.Remove(asset);
        await _db.SaveChangesAsync(ct);

        TempData["Success"] = "End screen u hoq.";
        return RedirectToAction(nameof(Index));
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SaveSocial(string? youtubeHandle, string? instagramHandle, string? tikTokHandle, CancellationToken ct)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        // Social handles belong to the user, not the organization, so the lookup is by user id
        // alone.
        var profile = await _db.SocialProfiles.FirstOrDefaultAsync(s => s.UserId == userId, ct);

        // The first save creates the profile row, and later saves update that same row.
        if (profile is null)
        {
            profile = new UserSocialProfile { UserId = userId };
            _db.SocialProfiles.Add(profile);
        }

        // All three handles are overwritten on each save, so a field posted blank clears the
        // stored handle to null.
        profile.YoutubeHandle = Normalize(youtubeHandle);
        profile.InstagramHandle = Normalize(instagramHandle);
        profile.TikTokHandle = Normalize(tikTokHandle);
        profile.UpdatedAt = DateTime.UtcNow;

        await _db.SaveChangesAsync(ct);
        TempData["Success"] = "Rrjetet sociale u ruajtën.";
        return RedirectToAction(nameof(Index));
    }

    private static string? Normalize(string? handle)
    {
        if (string.IsNullOrWhiteSpace(handle))
            return null;

        var trimmed = handle.Trim();
        return trimmed.Length > 80 ? trimmed[..80] : trimmed;
    }
}
