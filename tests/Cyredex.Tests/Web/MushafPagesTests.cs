/*
 * Checks that the mushaf video create form lists a reciter stored in the database and carries
 * every field the test posts. Posting those fields must queue a request with the chosen values and
 * redirect to that request's status page. The status page and the mushaf index must then both show
 * the request. The reciter row is added directly through a scoped AppDbContext, and the saved
 * request is read back from a fresh scope.
 */
using System.Net;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Cyredex.Tests.Web;

/// <summary>
/// Tests in the "web" collection share DesktopAppFactory and do not run in parallel with each
/// other.
/// </summary>
[Collection("web")]
public class MushafPagesTests(DesktopAppFactory desktop)
{
    [Fact]
    public async Task Create_form_queues_a_mushaf_video_that_status_and_index_show()
    {
        var client = await desktop.StartedClientAsync();
        // The reciter is added only if missing, because the app's database outlives this one test;
        // the create page reads its reciter list from this table.
        using (var scope = desktop.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            if (!await db.Reciters.AnyAsync(r => r.Code == ReciterId.Minshawi))
            {
                db.Reciters.Add(new Reciter { Code = ReciterId.Minshawi, DisplayName = "Minshawi" });
                await db.SaveChangesAsync();
            }
        }

        var page = await client.GetStringAsync("/Mushaf/Create");
        // This assertion depends on the reciter seeded above being rendered as an option.
        Assert.Contains("Minshawi", page);
        var fields = new Dictionary<string, string>
        {
            ["__RequestVerificationToken"] = DesktopAppFactory.FormToken(page),
            ["SurahNumber"] = "112",
            ["AyahStart"] = "1",
            ["AyahEnd"] = "4",
            ["ReciterId"] = ((int)ReciterId.Minshawi).ToString(),
            ["AlbanianEdition"] = "sq.ahmeti",
            ["Theme"] = "Sepia",
            ["MushafStyle"] = "Text",
            ["PanelStyle"] = "Smerald",
            ["HighlightAyah"] = "false",
            ["IncludeBismillah"] = "true",
        };
        // Every posted key must exist as a named input on the served form, so renaming a form
        // field breaks the test here rather than silently dropping a value.
        Assert.All(fields.Keys, name => Assert.Contains($"name=\"{name}\"", page));
        var post = await client.PostAsync("/Mushaf/Create", new FormUrlEncodedContent(fields));
        // A successful create answers with a redirect, not a page.
        Assert.Equal(HttpStatusCode.Redirect, post.StatusCode);

        using var check = desktop.Services.CreateScope();
        // Surah 112 together with panel style "Smerald" picks out this test's row; SingleAsync
        // throws if no row or more than one row matches.
        var request = await check.ServiceProvider.GetRequiredService<AppDbContext>().MushafVideoRequests
            .SingleAsync(m => m.SurahNumber == 112 && m.PanelStyle == "Smerald");
        // Checks that the end ayah, reciter, edition, theme and the "false" highlight value were
        // bound and stored as posted.
        Assert.Equal((4, ReciterId.Minshawi, "sq.ahmeti", "Sepia", false), (request.AyahEnd, request.ReciterId, request.AlbanianEdition, request.Theme, request.HighlightAyah));
        // The redirect must point at the status page of the newly stored request id.
        Assert.Equal($"/Mushaf/Status/{request.Id}", post.Headers.Location?.OriginalString);

        // Following the redirect must land on a status page that names the surah.
        Assert.Contains("Sureja 112.", await client.GetStringAsync(post.Headers.Location));
        Assert.Contains($"/Mushaf/Status/{request.Id}", await client.GetStringAsync("/Mushaf"));
    }
}
