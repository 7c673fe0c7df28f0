/*
 * Roles within an organization; OrgAdmin is 0, the default value.
 */
namespace Cyredex.Domain.Enums;

public enum OrgRole
{
    OrgAdmin = 0,
    VideoCreator = 1,
    Translator = 2
}
