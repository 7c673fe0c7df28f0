/*
 * Photo motions numbered from 1; None is 1, while 0 names nothing.
 */
namespace Cyredex.Domain.Enums;

public enum PhotoMotion
{
    None = 1,
    ZoomIn = 2,
    ZoomOut = 3,
    Pan = 4
}
