/*
 * Checks that posting the members form creates a user with the chosen role in the desktop
 * organization. The new member must then appear on the activity page. The member row is verified
 * in the database through a scoped AppDbContext, and the anti-forgery token comes from the members
 * page itself.
 */
using System.Net;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Cyredex.Tests.Web;

[Collection("web")]
public class OrganizationPagesTests(DesktopAppFactory desktop)
{
    [Fact]
    public async Task Members_page_adds_a_member_and_the_activity_page_shows_it()
    {
        var client = await desktop.StartedClientAsync();
        var page = await client.GetStringAsync("/Organization/Members");
        // The local desktop account must already be listed before anything is added.
        Assert.Contains("local@cyredex.desktop", page);

        // A fresh GUID in the address keeps each run's user distinct, so the SingleAsync lookups
        // below match exactly one row.
        var email = $"m{Guid.NewGuid():N}@example.test";
        var add = await client.PostAsync("/Organization/AddMember", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["__RequestVerificationToken"] = DesktopAppFactory.FormToken(page),
            ["NewEmail"] = email,
            ["NewPassword"] = "Member-pass1",
            ["NewRole"] = nameof(OrgRole.Translator),
        }));
        // A redirect signals that the member was accepted.
        Assert.Equal(HttpStatusCode.Redirect, add.StatusCode);

        using var scope = desktop.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        var user = await db.Users.SingleAsync(u => u.Email == email);
        // The role posted by enum name must come back as OrgRole.Translator on the membership row
        // of the new user.
        Assert.Equal(OrgRole.Translator, (await db.OrganizationMembers.SingleAsync(m => m.UserId == user.Id)).Role);

        Assert.Contains(email, await client.GetStringAsync("/Organization/Activity"));
    }
}
