namespace Cyredex.Web.Authorization;

/// <summary>
/// Names of the authorization policies used in [Authorize(Policy = ...)].
/// </summary>
public static class AuthorizationPolicies
{
    public const string RequireOrgAdmin = "RequireOrgAdmin";
    public const string RequireVideoCreatorOrAbove = "RequireVideoCreatorOrAbove";
    public const string RequireTranslator = "RequireTranslator";
}
