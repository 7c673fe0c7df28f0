/*
 * Immutable row holding one membership's id, user id, email and role.
 */
using Cyredex.Domain.Enums;

namespace Cyredex.Web.ViewModels;

public record MemberRow(
    int MembershipId,
    string UserId,
    string Email,
    OrgRole Role);
