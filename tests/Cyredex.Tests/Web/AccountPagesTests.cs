using System.Net;
using Cyredex.Infrastructure.Identity;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace Cyredex.Tests.Web;

[Collection("web")]
public class AccountPagesTests(ServerAppFactory server)
{
    [Fact]
    public async Task Login_form_signs_the_creator_in()
    {
        await server.EnsureCreatorAsync();
        var client = server.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        var response = await ServerAppFactory.PostLoginAsync(client, ServerAppFactory.Password);

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal("/Content", response.Headers.Location?.OriginalString);
        Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith(".AspNetCore.Identity.Application="));
    }

    [Fact]
    public async Task Wrong_password_shows_the_form_again_with_the_error()
    {
        await server.EnsureCreatorAsync();
        var client = server.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        var response = await ServerAppFactory.PostLoginAsync(client, "Wrong-pass1");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("Email ose fjalëkalim i gabuar.", WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync()));
    }

    [Fact]
    public async Task Repeated_wrong_passwords_lock_the_account_until_it_is_released()
    {
        await server.EnsureCreatorAsync();
        var client = server.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        try
        {
            for (var attempt = 0; attempt < 5; attempt++)
                await ServerAppFactory.PostLoginAsync(client, "Wrong-pass1");

            Assert.Equal(HttpStatusCode.OK, (await ServerAppFactory.PostLoginAsync(client, ServerAppFactory.Password)).StatusCode);
        }
        finally
        {
            using var scope = server.Services.CreateScope();
            var users = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
            var user = (await users.FindByEmailAsync(ServerAppFactory.Email))!;
            await users.SetLockoutEndDateAsync(user, null);
            await users.ResetAccessFailedCountAsync(user);
        }
    }

    [Fact]
    public async Task Anonymous_visitors_are_sent_to_login_from_the_job_dashboard_and_refused_by_the_test_video_api()
    {
        var client = server.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        var dashboard = await client.GetAsync("/hangfire");
        Assert.Equal(HttpStatusCode.Redirect, dashboard.StatusCode);
        Assert.Equal("/Account/Login?ReturnUrl=%2Fhangfire", dashboard.Headers.Location?.OriginalString);

        var enqueue = await client.PostAsync("/api/test-video/enqueue?surah=112&ayah=1", null);
        Assert.Equal(HttpStatusCode.Unauthorized, enqueue.StatusCode);
    }
}
