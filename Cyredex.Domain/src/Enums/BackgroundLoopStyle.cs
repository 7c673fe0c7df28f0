/*
 * Ways a background loops; numbering starts at 1, so 0 names nothing.
 */
namespace Cyredex.Domain.Enums;

public enum BackgroundLoopStyle
{
    Crossfade = 1,
    Boomerang = 2,
    Retime = 3
}
