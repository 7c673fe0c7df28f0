/*
 * Serves the public page for a shared video request, picked by the token in the URL and matched
 * against ShareToken without any authentication. Only requests that are completed and have an
 * output file are shown; anything else returns 404. Before the view model is built, a reciter
 * label is resolved and a thumbnail is looked for on disk. The page's own absolute link is rebuilt
 * from the same token.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.ViewModels;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Cyredex.Web.Controllers;

/// <summary>
/// Publike: kur dikush hap linkun e kërkesës së ndarë, shihet faqja publike
/// me video-në e gjeneruar, suren/ajetin dhe recituesin.
/// Endpointi është plotësisht publik (pa autentifikim).
/// </summary>
public class ShareController : Controller
{
    private readonly AppDbContext _db;

    public ShareController(AppDbContext dbContext)
    {
        _db = dbContext;
    }

    [HttpGet("/s/{token}")]
    public async Task<IActionResult> Index(string token, CancellationToken ct)
    {
        // This is a read-only lookup with the background asset loaded. AsNoTracking fits because
        // nothing here is saved, and a token that matches no row yields null.
        var request = await _db.VideoRequests
            .AsNoTracking()
            .Include(v => v.BackgroundAsset)
            .FirstOrDefaultAsync(v => v.ShareToken == token, ct);

        // An unknown token, an unfinished request and a request with a null or empty output path
        // all produce the same 404.
        if (request is null || request.Status != VideoStatus.Completed || string.IsNullOrEmpty(request.OutputFilePath))
        {
            return NotFound();
        }

        // Uploaded and YouTube audio use the stored uploader name or a fixed fallback label. Only
        // the default arm queries the database, matching Reciters.Code to ReciterId and falling
        // back to ReciterId as text when no reciter row exists.
        string reciterLabel = request.AudioSource switch
        {
            AudioSourceType.UserUpload => request.UploadedReciterName ?? "Audio i ngarkuar",
            AudioSourceType.YouTube => request.UploadedReciterName ?? "YouTube",
            _ => await _db.Reciters.AsNoTracking()
                .Where(r => r.Code == request.ReciterId)
                .Select(r => r.DisplayName)
                .FirstOrDefaultAsync(ct) ?? request.ReciterId.ToString(),
        };

        var thumbnailRelative = $"/generated/thumb_{request.Id}.jpg";
        // The disk path and the public URL point to the same thumb_{Id}.jpg under
        // wwwroot/generated. The path is resolved from the process working directory, not from the
        // web root setting.
        var thumbnailPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "generated", $"thumb_{request.Id}.jpg");
        bool thumbnailExists = System.IO.File.Exists(thumbnailPath);

        return View(new ShareViewModel
        {
            RequestId = request.Id,
            OutputFilePath = request.OutputFilePath!,
            ThumbnailPath = thumbnailExists ? thumbnailRelative : null,
            SurahNumber = request.SurahNumber,
            AyahNumber = request.AyahNumber,
            AyahNumberEnd = request.AyahNumberEnd,
            ReciterName = reciterLabel,
            AlbanianEdition = request.AlbanianEdition,
            CreatedAt = request.CreatedAt,
            ShareUrl = Url.Action(nameof(Index), "Share", new { token }, Request.Scheme)!,
        });
    }
}
