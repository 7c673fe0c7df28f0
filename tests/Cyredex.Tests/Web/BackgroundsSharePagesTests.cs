/*
 * Checks pages that read background and video rows written straight into the database. The first
 * test seeds an active background and a completed video with a share token, then reads the
 * library, the public share page and the stats page. The second test creates an asset over a
 * one-byte file and removes it through the Backgrounds page. It then posts a Pexels download for
 * the same video id and expects the removed row to be active again.
 */
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Persistence;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Cyredex.Tests.Web;

[Collection("web")]
public class BackgroundsSharePagesTests(DesktopAppFactory desktop)
{
    [Fact]
    public async Task Background_library_share_page_and_stats_show_their_data()
    {
        var client = await desktop.StartedClientAsync();
        using (var scope = desktop.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // Uses the organisation of the first membership row; FirstAsync throws if there is
            // none.
            var orgId = (await db.OrganizationMembers.FirstAsync()).OrganizationId;
            var background = new BackgroundAsset { FileName = "bg_share_test.jpg", DisplayName = "Sfondi i testit", IsActive = true, OrganizationId = orgId };
            db.BackgroundAssets.Add(background);
            await db.SaveChangesAsync();
            // The video reuses the tracked background instance, so EF links it through the Id
            // saved just above.
            db.VideoRequests.Add(new VideoRequest
            {
                SurahNumber = 97, AyahNumber = 1, AyahNumberEnd = 5, BackgroundAsset = background, Status = VideoStatus.Completed,
                OutputFilePath = "/generated/video_share_test.mp4", ShareToken = "sharetest97", CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow,
            });
            await db.SaveChangesAsync();
        }

        Assert.Contains("Sfondi i testit", await client.GetStringAsync("/Backgrounds/Browse?show=library"));
        Assert.Contains("src=\"/generated/video_share_test.mp4\"", await client.GetStringAsync("/s/sharetest97"));
        Assert.Contains("97. Al-Qadr", await client.GetStringAsync("/stats"));
    }

    [Fact]
    public async Task Saving_a_removed_background_again_brings_it_back_to_the_library()
    {
        var client = await desktop.StartedClientAsync();
        // A random id from 1,000,000 to 8,999,999 keeps this file and row apart from those of
        // other runs.
        var videoId = Random.Shared.Next(1_000_000, 9_000_000);
        var fileName = $"bg_pexels_{videoId}.mp4";
        var file = Path.Combine(desktop.Services.GetRequiredService<IWebHostEnvironment>().WebRootPath, "backgrounds", fileName);
        File.WriteAllBytes(file, [0]);
        try
        {
            int assetId;
            using (var scope = desktop.Services.CreateScope())
            {
                var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
                var asset = new BackgroundAsset { FileName = fileName, DisplayName = "Pexels - Autori", IsActive = true, OrganizationId = (await db.OrganizationMembers.FirstAsync()).OrganizationId };
                db.BackgroundAssets.Add(asset);
                await db.SaveChangesAsync();
                assetId = asset.Id;
            }
            // One token from the library page serves both posts. Neither response is checked; only
            // the row's final flag is asserted.
            var token = DesktopAppFactory.FormToken(await client.GetStringAsync("/Backgrounds/Browse?show=library"));
            await client.PostAsync("/Backgrounds/DeleteAsset", new FormUrlEncodedContent(new Dictionary<string, string> { ["__RequestVerificationToken"] = token, ["id"] = assetId.ToString() }));

            // The same videoId gives the same bg_pexels_{id}.mp4 name as the removed asset, and
            // that match is what brings the row back.
            await client.PostAsync("/Backgrounds/Download", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["__RequestVerificationToken"] = token, ["videoId"] = videoId.ToString(), ["videoUrl"] = "https://videos.pexels.com/x.mp4", ["authorName"] = "Autori", ["query"] = "mosque",
            }));

            using var check = desktop.Services.CreateScope();
            // A fresh scope means a fresh context, so IsActive is read from the database and not
            // from tracked state.
            Assert.True((await check.ServiceProvider.GetRequiredService<AppDbContext>().BackgroundAssets.SingleAsync(b => b.Id == assetId)).IsActive);
        }
        finally
        {
            // Runs even when an assertion fails, so the file does not stay in wwwroot/backgrounds.
            File.Delete(file);
        }
    }
}
