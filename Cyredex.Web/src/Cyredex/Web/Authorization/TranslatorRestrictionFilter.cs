using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Cyredex.Web.Authorization;

// Restricts Translator org members to their translation workflow UI.
// Non-translator members and unauthenticated users pass through unchanged.
public sealed class TranslatorRestrictionFilter : IAsyncAuthorizationFilter
{
    private readonly ICurrentOrgContext _orgContext;

    // Allowed controllers for translators.
    private static readonly HashSet<string> AllowedControllers = new(StringComparer.OrdinalIgnoreCase)
    {
        "Collaborate", "Settings", "Home", "Account", "Share", "Status", "Verse", "Site",
    };

    // Specific Video actions translators can use (their own video management views).
    private static readonly HashSet<string> AllowedVideoActions = new(StringComparer.OrdinalIgnoreCase)
    {
        "MyVideos", "Status", "Cancel", "Delete", "ReEnqueue",
    };

    public TranslatorRestrictionFilter(ICurrentOrgContext orgContext)
    {
        _orgContext = orgContext;
    }

    public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
    {
        var user = context.HttpContext.User;

        // Unauthenticated requests are left to other authorization, not redirected here.
        if (user.Identity?.IsAuthenticated != true)
            return;

        var membership = await _orgContext.GetMembershipAsync(context.HttpContext.RequestAborted);
        // Only the Translator role is restricted; members without an organization pass here and
        // are handled by the membership filter.
        if (membership is null || membership.Role != Domain.Enums.OrgRole.Translator)
            return;

        var controller = context.RouteData.Values["controller"]?.ToString() ?? string.Empty;
        var action = context.RouteData.Values["action"]?.ToString() ?? string.Empty;

        // Video is allowed only for the listed actions, so adding a Video action translators need
        // means adding it to that set.
        var isAllowed = AllowedControllers.Contains(controller)
            || (string.Equals(controller, "Video", StringComparison.OrdinalIgnoreCase)
                && AllowedVideoActions.Contains(action));

        // Collaborate is in the allowed set, so this redirect cannot loop.
        if (!isAllowed)
        {
            // Redirect translators to their collaboration main page.
            context.Result = new RedirectToActionResult("Index", "Collaborate", null);
        }
    }
}
