/*
 * Gates the Hangfire dashboard. An unauthenticated request gets a 302 to the login page, with
 * /hangfire as the return URL. An authenticated request is allowed only when the first membership
 * row found for its user id has the OrgAdmin role.
 */
using System.Security.Claims;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Persistence;
using Hangfire.Dashboard;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Cyredex.Web.Infrastructure;

// Requires an authenticated session with the org Owner role.
// Anonymous probes bounce to login instead of returning 401 so direct URL
// hits still land somewhere useful.
public class HangfireDashboardAuthFilter : IDashboardAuthorizationFilter
{
    private IServiceScopeFactory _scopeFactory;

    public HangfireDashboardAuthFilter(IServiceScopeFactory scopeFactory)
    {
        _scopeFactory = scopeFactory;
    }

    public bool Authorize(DashboardContext context)
    {
        HttpContext http = context.GetHttpContext();
        if (http.User.Identity?.IsAuthenticated != true)
        {
            string returnUrl = Uri.EscapeDataString("/hangfire");
            http.Response.Redirect("/Account/Login?ReturnUrl=" + returnUrl);
            // Sets 302 again just before the headers go out, so a status set after this filter
            // returns false does not replace the redirect.
            http.Response.OnStarting(() =>
            {
                http.Response.StatusCode = StatusCodes.Status302Found;
                return Task.CompletedTask;
            });
            return false;
        }

        string? userId = http.User.FindFirstValue(ClaimTypes.NameIdentifier);
        // An authenticated user without a NameIdentifier claim is refused with no redirect,
        // leaving the dashboard's own failure response.
        if (string.IsNullOrEmpty(userId))
        {
            return false;
        }

        // The filter holds only a scope factory, so each call opens its own scope to resolve
        // AppDbContext and disposes it when the method ends.
        using var scope = _scopeFactory.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // The nullable cast makes "no membership" come back as null rather than the enum's default
        // value, and null never equals OrgAdmin.
        OrgRole? role = db.OrganizationMembers
            .AsNoTracking()
            .Where(m => m.UserId == userId)
            .Select(m => (OrgRole?)m.Role)
            .FirstOrDefault();
        return role == OrgRole.OrgAdmin;
    }
}
