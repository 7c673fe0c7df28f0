namespace Cyredex.Domain.Constants;

public static class AppRoles
{
    public const string Admin = "Admin";
}
