/*
 * Post kinds and their photo or video output, both numbered from 1.
 */
namespace Cyredex.Domain.Enums;

public enum PostKind
{
    TextCard = 1,
    SubtitledVideo = 2
}

public enum PostOutputKind
{
    Photo = 1,
    Video = 2
}
