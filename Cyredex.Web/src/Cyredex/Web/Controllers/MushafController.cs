/*
 * Lets a signed-in user queue, follow, cancel and delete requests to render a Mushaf video for a
 * verse range of one surah. POST Create validates the form, stores a Pending MushafVideoRequest
 * row and only then enqueues a Hangfire MushafVideoJob with the new row's Id. Status and Progress
 * read that same row back as the job updates it. Every lookup filters by the user's NameIdentifier
 * claim, so each user reaches only their own requests.
 */
using System.Security.Claims;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Jobs;
using Cyredex.Infrastructure.Mushaf;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.Authorization;
using Cyredex.Web.Helpers;
using Cyredex.Web.ViewModels;
using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;

namespace Cyredex.Web.Controllers;

/// <summary>
/// YouTube Mushaf videos: a verse range of one surah with one reciter per
/// video, rendered by a background job.
/// </summary>
[Authorize]
public class MushafController : Controller
{
    private readonly AppDbContext _dbContext;
    private readonly ICurrentOrgContext _orgContext;
    private readonly IActivityLogger _activityLogger;
    private readonly IWebHostEnvironment _env;

    /// <summary>
    /// Non-admins may have at most this many Pending or Processing requests at once; POST Create
    /// enforces it, and org admins skip the check.
    /// </summary>
    private const int MaxActivePerUser = 1;

    public MushafController(
        AppDbContext dbContext,
        ICurrentOrgContext orgContext,
        IActivityLogger activityLogger,
        IWebHostEnvironment env)
    {
        _dbContext = dbContext;
        _orgContext = orgContext;
        _activityLogger = activityLogger;
        _env = env;
    }

    [HttpGet]
    public async Task<IActionResult> Index()
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);

        var videos = await _dbContext.MushafVideoRequests
            .AsNoTracking()
            .Where(m => m.UserId == userId)
            .OrderByDescending(m => m.CreatedAt)
            .Take(100)
            .ToListAsync();

        // All reciters are loaded, including inactive ones, so older videos still show a name
        // after their reciter is deactivated.
        var reciterNames = await _dbContext.Reciters
            .AsNoTracking()
            .ToDictionaryAsync(r => r.Code, r => r.DisplayName);

        return View(new MushafListViewModel { Videos = videos, ReciterNames = reciterNames });
    }

    [HttpGet]
    public async Task<IActionResult> Create()
    {
        var vm = new MushafCreateViewModel { ReciterOptions = await ReciterOptionsAsync() };

        // Pre-fill from the user's last request.
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        var last = await _dbContext.MushafVideoRequests
            .AsNoTracking()
            .Where(m => m.UserId == userId)
            .OrderByDescending(m => m.CreatedAt)
            .FirstOrDefaultAsync();

        if (last is not null)
        {
            vm.ReciterId = last.ReciterId;
            vm.AlbanianEdition = last.AlbanianEdition;
            // Anything other than "Sepia" or "Match" falls back to "Light", the same whitelist
            // POST Create applies.
            vm.Theme = last.Theme is "Sepia" or "Match" ? last.Theme : "Light";
            vm.MushafStyle = last.MushafStyle == "Text" ? "Text" : "Image1441";
            // A panel style that is no longer valid is not copied, so the view model default
            // stays.
            if (MushafPanelStyles.IsValid(last.PanelStyle))
            {
                vm.PanelStyle = last.PanelStyle;
            }
            vm.HighlightAyah = last.HighlightAyah;
            vm.IncludeBismillah = last.IncludeBismillah;

            // Suggests the next range: if the last request was surah 2, ayahs 1–50, and surah 2
            // has 286 verses, the form starts at surah 2, ayah 51. If it ended on the surah's last
            // verse, it moves to ayah 1 of the next surah. After the end of surah 114 neither
            // branch runs and the defaults stay. AyahEnd is never pre-filled.
            if (last.AyahEnd < QuranMetadata.VerseCount(last.SurahNumber))
            {
                // Continue straight after the previous range.
                vm.SurahNumber = last.SurahNumber;
                vm.AyahStart = last.AyahEnd + 1;
            }
            else if (last.SurahNumber < 114)
            {
                vm.SurahNumber = last.SurahNumber + 1;
                vm.AyahStart = 1;
            }
        }

        return View(vm);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Create(MushafCreateViewModel model)
    {
        // A zero verse count marks an invalid surah number, and the verse range checks are
        // skipped.
        var verseCount = QuranMetadata.VerseCount(model.SurahNumber);
        if (verseCount == 0)
        {
            ModelState.AddModelError(nameof(model.SurahNumber), "Zgjidh një sure (1–114).");
        }
        else
        {
            if (model.AyahStart < 1 || model.AyahStart > verseCount)
            {
                ModelState.AddModelError(nameof(model.AyahStart), $"Ajeti i parë duhet të jetë 1–{verseCount}.");
            }
            // An empty AyahEnd means through the surah's last verse, e.g. AyahStart 3 in a 7-verse
            // surah gives 3–7.
            var endAyah = model.AyahEnd ?? verseCount;
            if (endAyah < model.AyahStart || endAyah > verseCount)
            {
                ModelState.AddModelError(nameof(model.AyahEnd), $"Ajeti i fundit duhet të jetë {model.AyahStart}–{verseCount}.");
            }
        }

        if (!QuranEditions.IsValid(model.AlbanianEdition))
        {
            ModelState.AddModelError(nameof(model.AlbanianEdition), "Përkthim i panjohur.");
        }

        // The reciter must exist and be active, even though Index still shows inactive reciters'
        // names.
        var reciterExists = await _dbContext.Reciters
            .AnyAsync(r => r.Code == model.ReciterId && r.IsActive);
        if (!reciterExists)
        {
            ModelState.AddModelError(nameof(model.ReciterId), "Zgjidh recituesin.");
        }

        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);

        // A null membership counts as non-admin and leaves OrganizationId null on the new row.
        var membership = await _orgContext.GetMembershipAsync(HttpContext.RequestAborted);
        var isAdmin = membership?.Role == OrgRole.OrgAdmin;

        if (!isAdmin)
        {
            // Counts every Pending or Processing request of this user; with a limit of 1, one
            // unfinished video blocks the next.
            var activeCount = await _dbContext.MushafVideoRequests
                .CountAsync(m => m.UserId == userId &&
                                 (m.Status == VideoStatus.Pending || m.Status == VideoStatus.Processing));

            if (activeCount >= MaxActivePerUser)
            {
                ModelState.AddModelError(string.Empty,
                    "Ke tashmë një video YouTube në punim — prit sa të përfundojë.");
            }
        }

        // All checks run before this point, so the form shows every error at once; ReciterOptions
        // is not posted back and must be reloaded.
        if (!ModelState.IsValid)
        {
            model.ReciterOptions = await ReciterOptionsAsync();
            return View(model);
        }

        // Recomputed because endAyah is scoped to the else block above; a valid ModelState implies
        // verseCount is nonzero here.
        var endAyah2 = model.AyahEnd ?? verseCount;
        var request = new MushafVideoRequest
        {
            SurahNumber = model.SurahNumber,
            AyahStart = model.AyahStart,
            AyahEnd = endAyah2,
            ReciterId = model.ReciterId,
            AlbanianEdition = model.AlbanianEdition,
            Theme = model.Theme is "Sepia" or "Match" ? model.Theme : "Light",
            MushafStyle = model.MushafStyle == "Text" ? "Text" : "Image1441",
            PanelStyle = MushafPanelStyles.IsValid(model.PanelStyle)
                ? MushafPanelStyles.Get(model.PanelStyle).Key : "Rere",
            HighlightAyah = model.HighlightAyah,
            IncludeBismillah = model.IncludeBismillah,
            Status = VideoStatus.Pending,
            ProgressMessage = "Në radhë…",
            UserId = userId!,
            OrganizationId = membership?.OrganizationId,
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow
        };

        _dbContext.MushafVideoRequests.Add(request);
        // The row is saved before enqueueing so that request.Id is assigned; the job receives only
        // this Id.
        await _dbContext.SaveChangesAsync();

        await _activityLogger.LogAsync(userId ?? string.Empty, "VideoGenerated",
            $"Video YouTube (Mushaf) #{request.Id}",
            HttpContext.RequestAborted);

        // The job runs on the HangfireQueues.Local queue.
        BackgroundJob.Enqueue<MushafVideoJob>(HangfireQueues.Local, job => job.ExecuteAsync(request.Id));

        return RedirectToAction(nameof(Status), new { id = request.Id });
    }

    [HttpGet]
    public async Task<IActionResult> Status(int id)
    {
        var request = await FindOwnAsync(id);
        // Returns NotFound both for a missing id and for another user's request.
        return request is null ? NotFound() : View(request);
    }

    [HttpGet]
    public async Task<IActionResult> Progress(int id)
    {
        var request = await FindOwnAsync(id);
        if (request is null)
        {
            return NotFound();
        }

        // The status is sent as its numeric enum value.
        return Json(new
        {
            status = (int)request.Status,
            percent = request.ProgressPercent,
            message = request.ProgressMessage,
            error = request.ErrorMessage
        });
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Cancel(int id)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);

        // Tracked query, because the entity is modified and saved below.
        var request = await _dbContext.MushafVideoRequests
            .FirstOrDefaultAsync(m => m.Id == id && m.UserId == userId);

        if (request is null)
        {
            return NotFound();
        }

        // Rows in any other status are left unchanged but still redirect to Status. This only
        // writes Cancelled to the row; nothing here stops a running job directly.
        if (request.Status is VideoStatus.Pending or VideoStatus.Processing)
        {
            request.Status = VideoStatus.Cancelled;
            request.ProgressMessage = "Anuluar";
            request.UpdatedAt = DateTime.UtcNow;
            await _dbContext.SaveChangesAsync();
        }

        return RedirectToAction(nameof(Status), new { id });
    }

    /// <summary>Delete a video that is not being generated, and its rendered files.</summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Delete(int id)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);

        var request = await _dbContext.MushafVideoRequests
            .FirstOrDefaultAsync(m => m.Id == id && m.UserId == userId);

        if (request is null)
        {
            return NotFound();
        }

        // Only Processing blocks deletion; Pending, finished, failed and cancelled requests can be
        // deleted.
        if (request.Status == VideoStatus.Processing)
        {
            TempData["Error"] = "Videoja është duke u gjeneruar — anuloje së pari.";
            return RedirectToAction(nameof(Index));
        }

        foreach (var relative in new[] { request.OutputFilePath, request.ThumbnailPath, request.SubtitlesSrtPath })
        {
            if (string.IsNullOrEmpty(relative))
            {
                continue;
            }

            // Stored paths are web-relative with forward slashes, e.g. "/videos/a.mp4" becomes
            // WebRootPath plus "videos" and "a.mp4" joined by the platform separator. The leading
            // slash is trimmed because Path.Combine discards the first argument when the second is
            // rooted.
            var path = Path.Combine(_env.WebRootPath, relative.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
            try
            {
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
            }
            catch
            {
                // File cleanup is best-effort.
            }
        }

        // The row is removed even if some file deletions failed, since those errors are swallowed
        // above.
        _dbContext.MushafVideoRequests.Remove(request);
        await _dbContext.SaveChangesAsync();

        TempData["Success"] = "Videoja u fshi.";
        return RedirectToAction(nameof(Index));
    }

    /// <summary>
    /// No-tracking read for the read-only actions Status and Progress; it returns null for ids the
    /// user does not own.
    /// </summary>
    private async Task<MushafVideoRequest?> FindOwnAsync(int id)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);

        return await _dbContext.MushafVideoRequests
            .AsNoTracking()
            .FirstOrDefaultAsync(m => m.Id == id && m.UserId == userId);
    }

    /// <summary>
    /// Lists only active reciters, sorted by display name; each option value is the reciter Code as
    /// an integer string, which binds back to ReciterId.
    /// </summary>
    private Task<List<SelectListItem>> ReciterOptionsAsync() =>
        _dbContext.Reciters
            .AsNoTracking()
            .Where(r => r.IsActive)
            .OrderBy(r => r.DisplayName)
            .Select(r => new SelectListItem(r.DisplayName, ((int)r.Code).ToString()))
            .ToListAsync();
}
