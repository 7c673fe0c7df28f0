using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Cyredex.Web.Authorization;

// For authenticated users who have no org membership and are trying to access a non-allowed controller:
// - Page requests are redirected to the Login page.
// - API requests receive a 401 Unauthorized response.
public sealed class OrgMembershipRequiredFilter : IAsyncAuthorizationFilter
{
    private readonly ICurrentOrgContext _orgContext;

    /// <summary>
    /// Names are matched case-insensitively against the route value, so "account" and "Account"
    /// both pass.
    /// </summary>
    private static readonly HashSet<string> AllowedControllers = new(StringComparer.OrdinalIgnoreCase)
    {
        "Account", "Home", "Share", "Verse", "Site",
    };

    public OrgMembershipRequiredFilter(ICurrentOrgContext orgContext)
    {
        _orgContext = orgContext;
    }

    public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
    {
        var user = context.HttpContext.User;

        // Skip anonymous users — they have no identity to check.
        if (user.Identity?.IsAuthenticated != true)
            return;

        // Allow through controllers that intentionally don't require an org membership.
        var currentController = context.RouteData.Values["controller"]?.ToString() ?? string.Empty;
        if (AllowedControllers.Contains(currentController))
            return;

        var membership = await _orgContext.GetMembershipAsync(context.HttpContext.RequestAborted);
        if (membership is not null)
            return;

        // No org membership and not in an allowed controller.
        context.Result = context.HttpContext.Request.Path.StartsWithSegments("/api")
            ? new UnauthorizedResult()
            : new RedirectToActionResult("Login", "Account", null);
    }
}
