/*
 * Kinds of site item, numbered from 1, so 0 is unnamed.
 */
namespace Cyredex.Domain.Enums;

public enum SiteItemKind
{
    Article = 1,
    Video = 2,
    Book = 3
}
