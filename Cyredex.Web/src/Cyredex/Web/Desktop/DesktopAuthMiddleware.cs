/*
 * Puts the whole app behind a token read from the Desktop:Token setting and signs requests in as
 * one local user. /desktop/ping answers "ok" without any check. /desktop/start checks the token
 * query value, stores the token in a cookie, signs in and redirects to /Video/MyVideos. Any other
 * request needs that cookie to equal the token. A matching request that is not yet authenticated
 * is signed in and redirected to itself, and only authenticated requests reach the rest of the
 * pipeline. With no token configured, every request except ping gets 403.
 */
using System.Net;
using Cyredex.Infrastructure.Identity;
using Microsoft.AspNetCore.Identity;

namespace Cyredex.Web.Desktop;

/// <summary>
/// Kapja për modalitetin desktop:
///  - blloko çdo hyrje jashtë (cookie sekret i vendosur nga launcher-i),
///  - /desktop/start vendos cookie-n dhe rehull automatikisht si përdoruesi lokal,
///  - çdo request tjetër bën login në kujtesë (pa formë, pa fjalëkalim).
/// </summary>
public sealed class DesktopAuthMiddleware
{
    private readonly RequestDelegate _next;
    private readonly IConfiguration _config;
    private const string Cookie = "fz_desktop";

    public DesktopAuthMiddleware(RequestDelegate next, IConfiguration config)
    {
        _next = next;
        _config = config;
    }

    /// <summary>
    /// The Identity managers come in as InvokeAsync parameters because a middleware instance is
    /// built once, while these services are scoped to each request.
    /// </summary>
    public async Task InvokeAsync(HttpContext ctx, UserManager<ApplicationUser> users,
        SignInManager<ApplicationUser> signIn)
    {
        var token = _config["Desktop:Token"] ?? "";
        var path = ctx.Request.Path;

        // Ping is answered before any token check, so it works without the cookie.
        if (path.Equals("/desktop/ping", StringComparison.OrdinalIgnoreCase))
        {
            await ctx.Response.WriteAsync("ok");
            return;
        }

        if (path.Equals("/desktop/start", StringComparison.OrdinalIgnoreCase))
        {
            // A missing setting becomes an empty token, and that case rejects every start request
            // before any comparison is made.
            if (token.Length == 0 ||
                !string.Equals((string?)ctx.Request.Query["token"], token, StringComparison.Ordinal))
            {
                ctx.Response.StatusCode = StatusCodes.Status403Forbidden;
                return;
            }
            // HttpOnly keeps the cookie out of scripts, Strict keeps it off cross-site requests,
            // and IsEssential lets it be written even under a consent policy.
            ctx.Response.Cookies.Append(Cookie, token, new CookieOptions
            {
                HttpOnly = true,
                SameSite = SameSiteMode.Strict,
                IsEssential = true,
            });
            await SignInLocalAsync(users, signIn);
            // The request ends in a redirect, so the next request carries both the token cookie
            // and the sign-in cookie.
            ctx.Response.Redirect("/Video/MyVideos");
            return;
        }

        if (token.Length == 0 ||
            !string.Equals(ctx.Request.Cookies[Cookie], token, StringComparison.Ordinal))
        {
            ctx.Response.StatusCode = StatusCodes.Status403Forbidden;
            ctx.Response.ContentType = "text/plain; charset=utf-8";
            await ctx.Response.WriteAsync("Cyredex: hape nga aplikacioni desktop.");
            return;
        }

        // Reaching this point means the token cookie matched.
        if (ctx.User.Identity?.IsAuthenticated != true)
        {
            await SignInLocalAsync(users, signIn);
            // Cookie-ja e login-it vlen nga request-i i ardhshëm, ndaj rikthehu një herë.
            // GET-ët ruajnë query-n; të tjerat ridrejtohen vetëm te path-i.
            if (!HttpMethods.IsGet(ctx.Request.Method))
            {
                ctx.Response.Redirect(ctx.Request.Path);
                return;
            }
            ctx.Response.Redirect(ctx.Request.Path + ctx.Request.QueryString);
            return;
        }

        await _next(ctx);
    }

    private static async Task SignInLocalAsync(UserManager<ApplicationUser> users, SignInManager<ApplicationUser> signIn)
    {
        var user = await DesktopSetup.LocalUserAsync(users)
                   ?? throw new InvalidOperationException("Përdoruesi lokal mungon.");
        // isPersistent makes the sign-in cookie outlive the browser session, unlike the token
        // cookie, which has no expiry set.
        await signIn.SignInAsync(user, isPersistent: true);
    }
}
