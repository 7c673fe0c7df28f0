/*
 * Checks the public site pages. An article saved through the desktop edit form must show on the
 * public list at /shkrime and on its own page under its slug. A published book added directly to
 * the server app's database must show on the server home page. Each test uses its own factory, and
 * random title suffixes tie the stored rows and pages to one run.
 */
using System.Net;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Cyredex.Tests.Web;

[Collection("web")]
public class SitePagesTests(DesktopAppFactory desktop, ServerAppFactory server)
{
    [Fact]
    public async Task Article_saved_from_the_edit_form_shows_on_the_public_list_and_its_page()
    {
        var client = await desktop.StartedClientAsync();
        var form = await client.GetStringAsync("/Content/Create?kind=Article");
        // Eight hex characters of a GUID make the title unique, so SingleAsync and the page checks
        // match only this run.
        var title = "Durimi " + Guid.NewGuid().ToString("N")[..8];

        // The save is posted as multipart, one string part per field.
        var save = await client.PostAsync("/Content/Save", new MultipartFormDataContent
        {
            { new StringContent(DesktopAppFactory.FormToken(form)), "__RequestVerificationToken" },
            { new StringContent(nameof(SiteItemKind.Article)), "Kind" },
            { new StringContent(title), "Title" },
            { new StringContent("Teksti i shkrimit."), "Body" },
            { new StringContent("true"), "IsPublished" },
        });
        Assert.Equal(HttpStatusCode.Redirect, save.StatusCode);

        using var scope = desktop.Services.CreateScope();
        // The article is located by its unique title, and its slug is taken from the stored row
        // for the page URL.
        var item = await scope.ServiceProvider.GetRequiredService<AppDbContext>().SiteItems.SingleAsync(s => s.Title == title);
        Assert.True(item.IsPublished);

        Assert.Contains(title, await client.GetStringAsync("/shkrime"));
        Assert.Contains(title, await client.GetStringAsync($"/shkrime/{item.Slug}"));
    }

    [Fact]
    public async Task Home_page_shows_the_published_items()
    {
        // Prepares the server app before its database is touched.
        await server.EnsureCreatorAsync();
        var title = "Libri " + Guid.NewGuid().ToString("N")[..8];
        using (var scope = server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            db.SiteItems.Add(new SiteItem
            {
                Kind = SiteItemKind.Book, OrganizationId = (await db.Organizations.FirstAsync()).Id, Slug = title.ToLowerInvariant(),
                Title = title, IsPublished = true, PublishedAt = DateTime.UtcNow, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow
            });
            await db.SaveChangesAsync();
        }

        // An unauthenticated client created by the server factory must see the published book on
        // the home page.
        Assert.Contains(title, await server.CreateClient().GetStringAsync("/"));
    }
}
