/*
 * Background categories numbered from 1; the default 0 matches none.
 */
namespace Cyredex.Domain.Enums;

public enum BackgroundType
{
    Nature = 1,
    Islamic = 2,
    Abstract = 3,
    City = 4,
    Space = 5,
    Custom = 6
}
