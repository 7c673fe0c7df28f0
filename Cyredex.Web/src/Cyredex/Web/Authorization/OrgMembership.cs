/*
 * Pairs an organization id with the user's role in it.
 */
using Cyredex.Domain.Enums;

namespace Cyredex.Web.Authorization;

public record OrgMembership(int OrganizationId, OrgRole Role);
