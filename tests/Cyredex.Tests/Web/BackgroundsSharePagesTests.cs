using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Persistence;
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
            var orgId = (await db.OrganizationMembers.FirstAsync()).OrganizationId;
            var background = new BackgroundAsset { FileName = "bg_share_test.jpg", DisplayName = "Sfondi i testit", IsActive = true, OrganizationId = orgId };
            db.BackgroundAssets.Add(background);
            await db.SaveChangesAsync();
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
}
