/*
 * Checks the text-card post flow. The create form must expose every field the test sends, and a
 * multipart post must store a TextPost and redirect to its status page. The stored text must then
 * show on the status page and on the user's post list. The unique body text ties the stored row
 * and both pages to this run.
 */
using System.Net;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Cyredex.Tests.Web;

[Collection("web")]
public class PostPagesTests(DesktopAppFactory desktop)
{
    [Fact]
    public async Task Text_card_form_creates_a_post_that_status_and_my_posts_show()
    {
        var client = await desktop.StartedClientAsync();
        var page = await client.GetStringAsync("/Post/Create");
        // The GUID makes the body text unique, so SingleAsync finds only this run's post and the
        // page checks cannot match an older card.
        var text = $"Card {Guid.NewGuid():N}";

        var fields = new Dictionary<string, string>
        {
            ["__RequestVerificationToken"] = DesktopAppFactory.FormToken(page),
            ["Kind"] = "TextCard",
            ["BodyText"] = text,
            ["Attribution"] = "Kurani 2:255",
            ["Aspect"] = "Square1x1",
            ["StyleKey"] = "Editorial",
            ["OutputKind"] = "Photo",
            ["VideoDurationSec"] = "45",
            ["FontScale"] = "1.2",
            ["TextBackdrop"] = "Dark",
        };
        // Each key is checked as a named input on the create page before it is posted.
        Assert.All(fields.Keys, name => Assert.Contains($"name=\"{name}\"", page));
        // Each field is sent as its own multipart string part named after the form field.
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in fields)
            form.Add(new StringContent(value), name);
        var post = await client.PostAsync("/Post/Create", form);
        Assert.Equal(HttpStatusCode.Redirect, post.StatusCode);

        using var scope = desktop.Services.CreateScope();
        var saved = await scope.ServiceProvider.GetRequiredService<AppDbContext>().TextPosts.SingleAsync(p => p.BodyText == text);
        // The 45 seconds that were posted are expected back as 30.0, so the test pins that a Photo
        // text card does not keep the posted video duration; FontScale is posted but not checked.
        Assert.Equal((PostKind.TextCard, PostAspect.Square1x1, "Editorial", PostOutputKind.Photo, 30.0, "Dark"),
            (saved.Kind, saved.Aspect, saved.StyleKey, saved.OutputKind, saved.VideoDurationSec, saved.TextBackdrop));
        // The redirect target is the status page of the stored post id.
        Assert.Equal($"/Post/Status/{saved.Id}", post.Headers.Location?.OriginalString);

        Assert.Contains(text, await client.GetStringAsync(post.Headers.Location));
        Assert.Contains(text, await client.GetStringAsync("/Post/MyPosts"));
    }
}
