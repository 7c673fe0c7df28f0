/*
 * Post aspect ratios numbered from 1, so 0 names no member.
 */
namespace Cyredex.Domain.Enums;

public enum PostAspect
{
    Vertical9x16 = 1,
    Square1x1 = 2,
    Portrait4x5 = 3
}
