/*
 * Serves the public site for published articles, videos and books. List and detail routes for each
 * kind all go through ListAsync and DetailAsync, and a book reader, QR images and a download page
 * sit beside them. Most queries start from Published, which filters on IsPublished without change
 * tracking. DetailAsync loads its item tracked so it can increment and save a view count. Download
 * reads package files and version files from disk at request time, not from the database.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.Helpers;
using Cyredex.Web.ViewModels;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Cyredex.Web.Controllers;

/// <summary>
/// Faqja publike për artikujt, videot dhe librat e publikuar.
/// </summary>
public class SiteController : Controller
{
    private readonly AppDbContext _db;
    /// <summary>
    /// This is the number of items per list page. ListAsync fetches one row beyond it to tell
    /// whether a next page exists.
    /// </summary>
    private const int PageSize = 18;

    public SiteController(AppDbContext dbContext)
    {
        _db = dbContext;
    }

    [HttpGet("/shkrime")]
    public Task<IActionResult> Articles(int page = 1) => ListAsync(SiteItemKind.Article, page);

    [HttpGet("/videot")]
    public Task<IActionResult> Videos(int page = 1) => ListAsync(SiteItemKind.Video, page);

    [HttpGet("/libra")]
    public Task<IActionResult> Books(int page = 1) => ListAsync(SiteItemKind.Book, page);

    [HttpGet("/shkrime/{slug}")]
    public Task<IActionResult> Article(string slug) => DetailAsync(SiteItemKind.Article, slug, "Article");

    [HttpGet("/videot/{slug}")]
    public Task<IActionResult> Video(string slug) => DetailAsync(SiteItemKind.Video, slug, "Video");

    [HttpGet("/libra/{slug}")]
    public Task<IActionResult> Book(string slug) => DetailAsync(SiteItemKind.Book, slug, "Book");

    /// <summary>
    /// Faqja publike e shkarkimit: tri paketat e aplikacionit
    /// (Windows / macOS Apple Silicon / macOS Intel) me lidhje drejtpërdrejt
    /// mbi skedarët; madhësitë dhe versionet lexohen ndërsa faqja shfaqet.
    /// </summary>
    [HttpGet("/shkarko")]
    public IActionResult Download([FromServices] IWebHostEnvironment env)
    {
        // This builds the link data for one package under wwwroot/content/downloads. A missing
        // file gives a null URL, size 0 and no version, so each package is checked on its own.
        SiteDownloadFile Package(string name)
        {
            var file = new FileInfo(Path.Combine(env.WebRootPath, "content", "downloads", name));
            if (!file.Exists)
            {
                return new SiteDownloadFile(null, 0, null);
            }

            // The version comes from a sidecar file named after the package plus ".version",
            // trimmed. Without that file the version is null.
            var versionPath = file.FullName + ".version";
            var version = System.IO.File.Exists(versionPath) ? System.IO.File.ReadAllText(versionPath).Trim() : null;
            // The last-write ticks are appended as a query value, so replacing the file changes
            // the URL and a cached copy is not reused.
            return new SiteDownloadFile($"/content/downloads/{name}?v={file.LastWriteTimeUtc.Ticks}", file.Length, version);
        }

        return View(new SiteDownloadViewModel(
            Package("Cyredex-Windows-Setup.exe"),
            Package("Cyredex-Mac-AppleSilicon.tar.gz"),
            Package("Cyredex-Mac-Intel.tar.gz")));
    }

    /// <summary>
    /// Lexuesi i integruar i një libri të publikuar; kthen 404 kur libri s'ka skedar.
    /// </summary>
    [HttpGet("/libra/{slug}/lexo")]
    public async Task<IActionResult> Read(string slug)
    {
        var book = await Published()
            .FirstOrDefaultAsync(s => s.Kind == SiteItemKind.Book && s.Slug == slug);
        // This covers both a book that is not found and a published book with no MediaPath.
        if (book?.MediaPath is null)
        {
            return NotFound();
        }

        return View(book);
    }

    /// <summary>
    /// PNG e kartës QR për një përmbajtje të publikuar, ose — me <c>?code=1</c> — vetëm kodi.
    /// Me <c>dl=1</c> kthehet si skedar për shkarkim.
    /// </summary>
    [HttpGet("/qr/{slug}.png")]
    [ResponseCache(Duration = 86400)]
    public async Task<IActionResult> Qr(
        string slug,
        [FromServices] IQrCardRenderer renderer,
        string? code = null,
        string? dl = null)
    {
        // There is no kind filter, so the first published item of any kind with this slug is used.
        var item = await Published().FirstOrDefaultAsync(s => s.Slug == slug);
        if (item is null)
        {
            return NotFound();
        }

        // The QR target is an absolute URL made from the current scheme and host plus the path
        // from SiteContent.QrTargetUrl.
        var url = $"{Request.Scheme}://{Request.Host}{SiteContent.QrTargetUrl(item.Kind, item.Slug)}";
        // Only the exact strings "1" and "true" switch these flags on; any other value leaves them
        // off.
        var codeOnly = code is "1" or "true";
        bool attachment = dl is "1" or "true";

        byte[] png = codeOnly
            ? renderer.RenderCode(url, 1200)
            : renderer.RenderCard(new QrCardRequest(
                url,
                item.Title,
                SiteContent.KindLabel(item.Kind),
                SiteContent.QrCallToAction(item.Kind),
                Request.Host.Host));

        // For slug "dua", a download is named "dua-qr.png" for the code alone or "dua-karta.png"
        // for the full card. Without dl the PNG is sent inline.
        return attachment
            ? File(png, "image/png", item.Slug + (codeOnly ? "-qr" : "-karta") + ".png")
            : File(png, "image/png");
    }

    private async Task<IActionResult> ListAsync(SiteItemKind kind, int page)
    {
        // Zero or negative page numbers are treated as page 1.
        page = Math.Max(1, page);
        // Page 2 skips 18 and takes up to 19. If 19 come back, HasMore is true and only the first
        // 18 are shown.
        var materials = await Published()
            .Where(s => s.Kind == kind)
            .OrderByDescending(s => s.PublishedAt)
            .Skip((page - 1) * PageSize)
            .Take(PageSize + 1)
            .ToListAsync();

        return View("List", new SiteListViewModel
        {
            Kind = kind,
            Page = page,
            HasMore = materials.Count > PageSize,
            Items = materials.Take(PageSize).ToList(),
        });
    }

    private async Task<IActionResult> DetailAsync(SiteItemKind kind, string slug, string viewName)
    {
        // Unlike Published, this query is tracked so that the ViewCount change below is saved.
        // IsPublished is checked inline here instead.
        var item = await _db.SiteItems.FirstOrDefaultAsync(s => s.IsPublished && s.Kind == kind && s.Slug == slug);
        if (item is null)
        {
            return NotFound();
        }

        // The count is incremented and saved before the related items are loaded, on every
        // successful detail view.
        item.ViewCount++;
        await _db.SaveChangesAsync();

        // This loads other published items of the same kind, newest first and excluding the
        // current one: up to 6 for videos and 4 for articles and books.
        var more = await Published()
            .Where(s => s.Kind == kind && s.Id != item.Id)
            .OrderByDescending(s => s.PublishedAt)
            .Take(kind == SiteItemKind.Video ? 6 : 4)
            .ToListAsync();

        return View(viewName, new SiteDetailViewModel { Item = item, More = more });
    }

    /// <summary>
    /// This is the shared base query: only published items, read without change tracking.
    /// </summary>
    private IQueryable<SiteItem> Published() => _db.SiteItems.AsNoTracking().Where(s => s.IsPublished);
}
