/*
 * Checks the settings page. It must carry the upload form, and the social handles form must store
 * the handles for the local desktop user. A padded handle must be stored trimmed, an empty handle
 * must be stored as null, and the saved handle must then be shown back in the form.
 */
using System.Net;
using Cyredex.Infrastructure.Identity;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.Desktop;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Cyredex.Tests.Web;

[Collection("web")]
public class SettingsPagesTests(DesktopAppFactory desktop)
{
    [Fact]
    public async Task Social_handles_form_stores_the_handles_and_the_page_shows_them()
    {
        var client = await desktop.StartedClientAsync();
        var page = await client.GetStringAsync("/Settings");
        // The page must also hold the upload form, which is a separate action from the social
        // handles form.
        Assert.Contains("action=\"/Settings/Upload\"", page);

        // The YouTube handle is padded with spaces and the TikTok handle is empty, to exercise
        // both normalizations.
        var post = await client.PostAsync("/Settings/SaveSocial", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["__RequestVerificationToken"] = DesktopAppFactory.FormToken(page),
            ["youtubeHandle"] = " @kanali ",
            ["instagramHandle"] = "@insta",
            ["tikTokHandle"] = "",
        }));
        Assert.Equal(HttpStatusCode.Redirect, post.StatusCode);

        using var scope = desktop.Services.CreateScope();
        var user = await DesktopSetup.LocalUserAsync(scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>());
        // SingleAsync requires one profile row for the local user, so repeated saves must update
        // that row.
        var profile = await scope.ServiceProvider.GetRequiredService<AppDbContext>().SocialProfiles.SingleAsync(s => s.UserId == user!.Id);
        // The spaces are trimmed and the empty TikTok value is stored as null.
        Assert.Equal(("@kanali", "@insta", null), (profile.YoutubeHandle, profile.InstagramHandle, profile.TikTokHandle));
        // The saved value is rendered back into the form input.
        Assert.Contains("value=\"@kanali\"", await client.GetStringAsync("/Settings"));
    }
}
