/*
 * String names for recorded activity on videos, templates and members; each constant's value is
 * the same text as its own name.
 */
namespace Cyredex.Domain.Entities;

public static class ActivityActions
{
    public const string VideoCreated = "VideoCreated";
    public const string VideoDeleted = "VideoDeleted";
    public const string VideoGenerated = "VideoGenerated";
    public const string TemplateSaved = "TemplateSaved";
    public const string MemberInvited = "MemberInvited";
    public const string MemberRemoved = "MemberRemoved";
    public const string MemberRoleChanged = "MemberRoleChanged";
}
