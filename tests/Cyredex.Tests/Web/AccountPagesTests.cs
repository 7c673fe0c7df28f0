/*
 * Drives the server-mode app through ServerAppFactory's in-process test server. It covers the
 * login form, account lockout, access without a session to the Hangfire dashboard and the
 * test-video API, and a signed-in user with no organisation membership. It also covers per-owner
 * delivery of render progress over the SignalR hub. All tests share one factory, and so one SQLite
 * database, through the "web" collection. Any test that changes the creator's account or
 * membership restores it in a finally block. Clients turn off automatic redirects, so each test
 * can assert the redirect itself.
 */
using System.Net;
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Infrastructure.Identity;
using Cyredex.Infrastructure.Persistence;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.Mvc.Testing.Handlers;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Cyredex.Tests.Web;

/// <summary>
/// Tests in one xUnit collection share its fixtures and do not run in parallel with each other.
/// </summary>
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
        // Success redirects to the returnUrl that PostLoginAsync put on the form and sets the
        // Identity cookie.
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
        // The page is HTML-decoded first, because Razor may write non-ASCII letters such as ë as
        // entities.
        Assert.Contains("Email ose fjalëkalim i gabuar.", WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync()));
    }

    [Fact]
    public async Task Repeated_wrong_passwords_lock_the_account_until_it_is_released()
    {
        await server.EnsureCreatorAsync();
        var client = server.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        try
        {
            // Five wrong attempts in a row are meant to trip the lockout.
            for (var attempt = 0; attempt < 5; attempt++)
                await ServerAppFactory.PostLoginAsync(client, "Wrong-pass1");

            // The correct password now gets 200, meaning the form is shown again instead of a
            // redirect, so the account is locked.
            Assert.Equal(HttpStatusCode.OK, (await ServerAppFactory.PostLoginAsync(client, ServerAppFactory.Password)).StatusCode);
        }
        finally
        {
            // Clearing the lockout end and the failure count lets later tests in the collection
            // sign in again.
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
        // The dashboard sends the visitor to login with the path encoded as ReturnUrl.
        Assert.Equal("/Account/Login?ReturnUrl=%2Fhangfire", dashboard.Headers.Location?.OriginalString);

        var enqueue = await client.PostAsync("/api/test-video/enqueue?surah=112&ayah=1", null);
        // The API answers 401 rather than redirecting to the login page.
        Assert.Equal(HttpStatusCode.Unauthorized, enqueue.StatusCode);
    }

    [Fact]
    public async Task A_signed_in_user_outside_every_organization_gets_the_login_form_instead_of_a_redirect_loop()
    {
        var client = await server.SignedInClientAsync();
        using var scope = server.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        var userId = (await scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>().FindByEmailAsync(ServerAppFactory.Email))!.Id;
        var membership = await db.OrganizationMembers.SingleAsync(m => m.UserId == userId);
        // Removing the membership is what makes this user "outside every organization".
        db.OrganizationMembers.Remove(membership);
        await db.SaveChangesAsync();
        try
        {
            // With no membership, /Video/Create redirects to /Account/Login. The login page itself
            // answers 200 rather than redirecting again.
            Assert.Equal("/Account/Login", (await client.GetAsync("/Video/Create")).Headers.Location?.OriginalString);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/Account/Login")).StatusCode);
        }
        finally
        {
            // The removed row was deleted, so a new row with the same organisation and role
            // restores access for other tests.
            db.OrganizationMembers.Add(new OrganizationMember { OrganizationId = membership.OrganizationId, UserId = userId, Role = membership.Role, CreatedAt = DateTime.UtcNow });
            await db.SaveChangesAsync();
        }
    }

    [Fact]
    public async Task Render_progress_reaches_the_owner_of_the_request_and_no_other_connection()
    {
        await server.EnsureCreatorAsync();
        // The background asset is created through the navigation property and saved together with
        // the request.
        var request = new VideoRequest { SurahNumber = 112, AyahNumber = 1, BackgroundAsset = new BackgroundAsset { FileName = "bg_hub_test.jpg", DisplayName = "Sfond" } };
        using (var scope = server.Services.CreateScope())
        {
            request.UserId = (await scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>().FindByEmailAsync(ServerAppFactory.Email))!.Id;
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            db.VideoRequests.Add(request);
            await db.SaveChangesAsync();
            // The 40% update is reported before any hub connection exists, so a client can only
            // receive it by replay.
            await scope.ServiceProvider.GetRequiredService<IVideoProgressNotifier>().ReportAsync(new VideoProgressUpdate(request.Id, 40, "Po renderohet", 1), default);
        }
        // The owner's cookies are collected here and reused for the hub connection.
        var ownerCookies = new CookieContainer();
        // CookieContainerHandler stores the login cookies in ownerCookies while routing requests
        // into the test server.
        using (var owner = new HttpClient(new CookieContainerHandler(ownerCookies) { InnerHandler = server.Server.CreateHandler() }) { BaseAddress = server.Server.BaseAddress })
            Assert.Equal(HttpStatusCode.Redirect, (await ServerAppFactory.PostLoginAsync(owner, ServerAppFactory.Password)).StatusCode);

        // The latest frame is replayed on Subscribe, to the connections that may see it.
        async Task<int?> PercentSeenAsync(CookieContainer cookies)
        {
            var frame = new TaskCompletionSource<VideoProgressUpdate>();
            await using var connection = new HubConnectionBuilder().WithUrl(new Uri(server.Server.BaseAddress, "hubs/video"), o =>
            {
                // Long polling sends every hub call through the HttpMessageHandler below, which is
                // how it reaches the in-process test server.
                o.Transports = HttpTransportType.LongPolling;
                o.HttpMessageHandlerFactory = _ => new CookieContainerHandler(cookies) { InnerHandler = server.Server.CreateHandler() };
            }).Build();
            connection.On<VideoProgressUpdate>("progress", update => frame.TrySetResult(update));
            await connection.StartAsync();
            await connection.InvokeAsync("Subscribe", request.Id);
            // Waits up to 2 s; null means no progress frame arrived at all.
            return await Task.WhenAny(frame.Task, Task.Delay(2000)) == frame.Task ? frame.Task.Result.Percent : null;
        }

        Assert.Equal(40, await PercentSeenAsync(ownerCookies));
        // An empty cookie container is an anonymous connection, which must not receive the owner's
        // update.
        Assert.Null(await PercentSeenAsync(new CookieContainer()));
    }
}
