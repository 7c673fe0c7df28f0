/*
 * Handles sign-in and sign-out through ASP.NET Core Identity and picks where each signed-in user
 * lands. The GET form is skipped for a user who already belongs to an organization. A successful
 * POST goes to a local return URL when one is given, otherwise it reads the user's first
 * membership role: Translator goes to Collaborate, and every other role, or no membership, goes to
 * Video/Create. Logout ends the session and returns to Home.
 */
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Identity;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Cyredex.Web.Controllers;

public class AccountController : Controller
{
    private readonly UserManager<ApplicationUser> _userManager;
    private readonly SignInManager<ApplicationUser> _signInManager;
    private readonly AppDbContext _db;

    public AccountController(UserManager<ApplicationUser> userManager,
        SignInManager<ApplicationUser> signInManager, AppDbContext dbContext)
    {
        _userManager = userManager;
        _signInManager = signInManager;
        _db = dbContext;
    }

    [HttpGet]
    [AllowAnonymous]
    public async Task<IActionResult> Login(string? returnUrl = null)
    {
        // A signed-in user skips the form. Without an organization the membership filter sends
        // Video back here, so that user gets the form instead.
        if (User.Identity?.IsAuthenticated == true &&
            await _db.OrganizationMembers.AnyAsync(m => m.UserId == _userManager.GetUserId(User)))
            return RedirectToAction("Create", "Video");

        ViewBag.ReturnUrl = returnUrl;
        return View();
    }

    [HttpPost]
    [AllowAnonymous]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Login(LoginViewModel model, string? returnUrl = null)
    {
        if (!ModelState.IsValid)
            return View(model);

        // lockoutOnFailure is true, so failed attempts count toward account lockout.
        var result = await _signInManager.PasswordSignInAsync(model.Email, model.Password, model.RememberMe, lockoutOnFailure: true);
        if (result.Succeeded)
        {
            // Url.IsLocalUrl lets only paths on this site through, so a return URL pointing at
            // another host falls back to the role-based redirect.
            if (!string.IsNullOrEmpty(returnUrl) && Url.IsLocalUrl(returnUrl))
                return LocalRedirect(returnUrl);

            // The user is loaded again by email because the sign-in result reports only the
            // outcome, not the account.
            var user = await _userManager.FindByEmailAsync(model.Email);
            if (user is not null)
            {
                // The cast to nullable OrgRole makes a user with no membership produce null rather
                // than the enum's zero value, which could equal a real role. With several
                // memberships and no ordering, whichever row comes first decides the redirect.
                var role = await _db.OrganizationMembers.AsNoTracking()
                    .Where(m => m.UserId == user.Id)
                    .Select(m => (OrgRole?)m.Role)
                    .FirstOrDefaultAsync();

                if (role == OrgRole.Translator)
                    return RedirectToAction("Index", "Collaborate");
            }
            return RedirectToAction("Create", "Video");
        }

        // Every failed outcome, including a locked-out account, gets this same message.
        ModelState.AddModelError(string.Empty, "Email ose fjalëkalim i gabuar.");
        return View(model);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Logout()
    {
        // Removes the Identity authentication cookie; the redirect then loads Home without it.
        await _signInManager.SignOutAsync();
        return RedirectToAction("Index", "Home");
    }
}
