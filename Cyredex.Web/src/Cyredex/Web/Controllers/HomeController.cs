/*
 * Serves the site's home, panel, privacy and error pages. On desktop the home page redirects to
 * the user's video library. Otherwise it shows the newest featured published item plus the latest
 * 10 videos, 5 articles and 6 books.
 */
using System.Diagnostics;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Cyredex.Web.Controllers;

public class HomeController(AppDbContext dbContext, IConfiguration configuration) : Controller
{
    public async Task<IActionResult> Index()
    {
        // Në desktop nuk ka publikim — hap direkt bibliotekën e videove të përdoruesit.
        if (configuration.IsDesktop()) return RedirectToAction("MyVideos", "Video");

        // This only builds the query, and each await below runs its own read-only query on it.
        var published = dbContext.SiteItems.AsNoTracking().Where(s => s.IsPublished);
        // Featured is null when nothing published is featured, and it is not excluded from its
        // kind's list.
        SiteItem? featured = await published.Where(s => s.IsFeatured)
            .OrderByDescending(s => s.PublishedAt).FirstOrDefaultAsync();

        var model = new SiteHomeViewModel
        {
            Featured = featured,
            Videos = await published.Where(s => s.Kind == SiteItemKind.Video).OrderByDescending(s => s.PublishedAt).Take(10).ToListAsync(),
            Articles = await published.Where(s => s.Kind == SiteItemKind.Article).OrderByDescending(s => s.PublishedAt).Take(5).ToListAsync(),
            Books = await published.Where(s => s.Kind == SiteItemKind.Book).OrderByDescending(s => s.PublishedAt).Take(6).ToListAsync()
        };
        return View(model);
    }

    [Authorize]
    public IActionResult Panel() => View();

    public IActionResult Privacy() => View();

    /// <summary>
    /// Caching is disabled so each error page shows its own request id.
    /// </summary>
    [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
    public IActionResult Error() => View(new ErrorViewModel
    {
        RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier
    });
}
