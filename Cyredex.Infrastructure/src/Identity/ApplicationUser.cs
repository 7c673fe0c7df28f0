/*
 * Identity user type that adds no members to IdentityUser.
 */
using Microsoft.AspNetCore.Identity;

namespace Cyredex.Infrastructure.Identity;

public class ApplicationUser : IdentityUser;
